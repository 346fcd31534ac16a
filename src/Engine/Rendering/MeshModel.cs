using OpenTK.Mathematics;

namespace VoxelGame.Engine.Rendering
{
    /// <summary>
    /// A collection of meshes used to build an object
    /// </summary>
    public class MeshModel
    {
        /// <summary>
        /// The individual mesh entries that make up this model
        /// </summary>
        public MeshEntry[] Children = [];

        /// <summary>
        /// Copies this mesh model and all its children, while replacing specific materials on those meshes with new ones
        /// </summary>
        /// <param name="replacingMaterials">The materials to replace, key is the original materials name and value is the replacement</param>
        /// <returns></returns>
        public MeshModel CopyWithNewMaterialTextures(Dictionary<string, Material> replacingMaterials)
        {
            // Only the entry arrays are new. Meshes, and any materials that are not replaced, are
            // shared with the source model, so changing one of them affects both models.
            MeshEntry[] newMeshEntries = new MeshEntry[Children.Length];
            for(int i = 0; i < newMeshEntries.Length; i++)
                newMeshEntries[i] = Children[i].CopyWithNewMaterials(replacingMaterials);
            // An empty model yields an empty copy.
            return new MeshModel() { Children = newMeshEntries };
        }

        /// <summary>
        /// Queues this model for rendering, and applies the provided transform and optional material to its children
        /// </summary>
        /// <param name="modelTransform">The master model's transform</param>
        /// <param name="overrideMaterial">An optional replacing material to replace all children's materials with</param>
        public void QueueRenderables(Matrix4 modelTransform, Material? overrideMaterial = default)
        {
            // Each child's DefaultTransform is applied before the model transform. With row
            // vectors, that places the child within the model first.
            for (int childIndex = 0; childIndex < Children.Length; childIndex++)
                for (int i = 0; i < Children[childIndex].SubMeshes.Length; i++)
                    Renderer.Queue(new(Children[childIndex].SubMeshes[i].Mesh, overrideMaterial ?? Children[childIndex].SubMeshes[i].Material, Children[childIndex].DefaultTransform * modelTransform));
        }
    }

    /// <summary>
    /// An OpenGL object that holds a collection of meshes with unique materials
    /// </summary>
    public class MeshEntry
    {
        /// <summary>
        /// The meshes that make up this entry
        /// </summary>
        public SubMeshEntry[] SubMeshes = [];
        /// <summary>
        /// The default transforms applied to this entry
        /// </summary>
        public Matrix4 DefaultTransform = Matrix4.Identity;

        /// <summary>
        /// Copies the entry and replaces materials with those of the same name in the provided materials dictionary
        /// </summary>
        /// <param name="replacingMaterials">The materials to replace, key is the name of the material and value is the replacement</param>
        /// <returns>A duplicate MeshEntry with replaced materials</returns>
        public MeshEntry CopyWithNewMaterials(Dictionary<string, Material> replacingMaterials)
        {
            SubMeshEntry[] newSubMeshes = new SubMeshEntry[SubMeshes.Length];
            for (int i = 0; i < newSubMeshes.Length; i++)
            {
                // Matching is by material name, so every submesh whose material shares that name
                // is replaced. Names are compared with the dictionary's own comparer, which is
                // case-sensitive by default.
                Material material = replacingMaterials.ContainsKey(SubMeshes[i].Material.Name) ? replacingMaterials[SubMeshes[i].Material.Name] : SubMeshes[i].Material;
                newSubMeshes[i] = new(SubMeshes[i].Mesh, material);
            }
            // The Matrix4 struct is copied by value, so changing the copy's transform later does
            // not affect this entry.
            return new MeshEntry() { DefaultTransform = DefaultTransform, SubMeshes = newSubMeshes };
        }
    }

    /// <summary>
    /// An entry to a MeshEntry that provides one mesh and core material
    /// </summary>
    /// <param name="mesh">The mesh</param>
    /// <param name="material">The core material</param>
    public class SubMeshEntry(Mesh mesh, Material material)
    {
        /// <summary>
        /// The model containing the VAO, VBO, EBO, vertices, and indices
        /// </summary>
        public Mesh Mesh { get; } = mesh;
        /// <summary>
        /// The core material used to render the mesh
        /// </summary>
        public Material Material { get; } = material;
    }
}
