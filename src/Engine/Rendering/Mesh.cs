namespace VoxelGame.Engine.Rendering
{
    /// <summary>
    /// Represents geometry of a single OpenGL object
    /// </summary>
    public class Mesh
    {
        /// <summary>
        /// Creates a new simple mesh object without material or textures
        /// </summary>
        public Mesh(int vertices, int indicies, int vao, int vbo, int ebo)
        {
            // The values are OpenGL handles owned by the caller; this class neither creates nor
            // deletes them.
            Vertices = vertices;
            Indicies = indicies;
            VAO = vao;
            VBO = vbo;
            EBO = ebo;
        }

        /// <summary>
        /// The OpenGL pointer to the vertice array
        /// </summary>
        public int Vertices { get; }
        /// <summary>
        /// The OpenGL pointer to the index array
        /// </summary>
        public int Indicies { get; }
        /// <summary>
        /// The OpenGL pointer to the vertex-array object
        /// </summary>
        public int VAO { get; }
        /// <summary>
        /// The OpenGL pointer to the vertex-buffer object
        /// </summary>
        public int VBO { get; }
        /// <summary>
        /// The OpenGL pointer to the element-buffer object
        /// </summary>
        public int EBO { get; }
    }
}
