using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Engine.Shaders;

namespace VoxelGame.Engine.Rendering
{
    /// <summary>
    /// A collection of textures and a shader to determine how a mesh is rendered
    /// </summary>
    public class Material(string name, Shader shader, Texture? albedo = default, Texture? occlusionRoughnessMetallic = default, Texture? emissive = default, float metallicFactor = 0, float roughnessFactor = 1, float occlusionFactor = 1, float emissiveFactor = 0, bool doubleSidedRender = false)
    {
        /// <summary>
        /// The name of the material
        /// </summary>
        public string Name { get; } = name;
        /// <summary>
        /// The shader used to render the material
        /// </summary>
        public Shader Shader { get; } = shader;
        /// <summary>
        /// The albedo texture used by the material
        /// </summary>
        public Texture? Albedo = albedo;
        /// <summary>
        /// The texture containing the occlusion (R channel), roughness (G), and metallic (B) information used by the material
        /// </summary>
        public Texture? OcclusionRoughnessMetallic = occlusionRoughnessMetallic;
        /// <summary>
        /// The texture containing the emissive information used by the material
        /// </summary>
        public Texture? Emissive = emissive;
        /// <summary>
        /// The level of metallic
        /// </summary>
        public float MetallicFactor = metallicFactor;
        /// <summary>
        /// The level of roughness
        /// </summary>
        public float RoughnessFactor = roughnessFactor;
        /// <summary>
        /// The level of occlusion
        /// </summary>
        public float OcclusionFactor = occlusionFactor;
        /// <summary>
        /// The level of emissivity
        /// </summary>
        public float EmissiveFactor = emissiveFactor;
        /// <summary>
        /// Whether the material will render without culling
        /// </summary>
        public bool DoubleSidedRender = doubleSidedRender;

        /// <summary>
        /// Additional textures not required by the material
        /// </summary>
        private readonly Dictionary<string, Texture> _additionalTextures = [];

        /// <summary>
        /// Prepares this material by binding the shader and sending all properties to be used when rendering
        /// </summary>
        /// <param name="viewProjectionMatrix">The view-projection matrix</param>
        /// <param name="viewMatrix">The view matrix</param>
        /// <param name="projectionMatrix">The projection matrix</param>
        /// <param name="cameraToWorldMatrix">The camera's model matrix</param>
        public void UseMaterial(Matrix4 viewProjectionMatrix, Matrix4 viewMatrix, Matrix4 projectionMatrix, Matrix4 cameraToWorldMatrix)
        {
            // The shader must be bound first, because every following uniform and texture call
            // targets the shader that is currently in use.
            Shader.Use();
            Shader.SetViewMatrix(viewMatrix);
            Shader.SetProjectionMatrix(projectionMatrix);
            Shader.SetViewProjectionMatrix(viewProjectionMatrix);
            Shader.SetCameraToWorldMatrix(cameraToWorldMatrix);


            // A null texture sends neither the sampler nor its tint, so the shader keeps whatever
            // was last set by a material using the same shader.
            if (Albedo != null)
            {
                Shader.ModifyTexture("albedo", Albedo.TextureId, Albedo.Target);
                Shader.SetColor("albedoTint", Albedo.Tint);
            }
            if (OcclusionRoughnessMetallic != null)
            {
                Shader.ModifyTexture("occlusionRoughnessMetallic", OcclusionRoughnessMetallic.TextureId, OcclusionRoughnessMetallic.Target);
                // The tint is built from the material factors, not from the texture's own tint,
                // and its channels follow the texture's layout: occlusion, roughness, metallic.
                Shader.SetColorRGB("occlusionRoughnessMetallicTint", new Color4(OcclusionFactor, RoughnessFactor, MetallicFactor, 1f));
            }
            if (Emissive != null)
            {
                Shader.ModifyTexture("emissive", Emissive.TextureId, Emissive.Target);
                Shader.SetColor("emissiveTint", Emissive.Tint);
            }

            // Additional textures are bound after the built-in ones, so one registered as
            // "albedo", "occlusionRoughnessMetallic" or "emissive" replaces that built-in binding.
            if (_additionalTextures.Count > 0)
                foreach (KeyValuePair<string, Texture> kvp in _additionalTextures)
                    Shader.ModifyTexture(kvp.Key, kvp.Value.TextureId, kvp.Value.Target);

            // Culling is global GL state, so each material sets it explicitly; otherwise a
            // double-sided material would leave culling off for whatever draws next.
            if (DoubleSidedRender)
                GL.Disable(EnableCap.CullFace);
            else
            {
                GL.Enable(EnableCap.CullFace);
                GL.CullFace(CullFaceMode.Back);
            }
        }

        /// <summary>
        /// Adds an additional texture to the collection, or modifies an existing one if it already exists
        /// </summary>
        /// <param name="textureName">The name of the texture</param>
        /// <param name="texture">The texture object</param>
        public void AddOrModifyAdditionalTexture(string textureName, Texture texture)
        {
            // The indexer alone would insert or replace; either way a name holds only one texture.
            if (_additionalTextures.ContainsKey(textureName))
            {
                _additionalTextures[textureName] = texture;
                return;
            }
            _additionalTextures.Add(textureName, texture);
        }
    }
}
