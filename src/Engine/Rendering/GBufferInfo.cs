using OpenTK.Mathematics;

namespace VoxelGame.Engine.Rendering
{
    /// <summary>
    /// Returns information about a Deffered Render Buffer Object
    /// </summary>
    /// <param name="fbo">The Framebuffer Object</param>
    /// <param name="positions">The Positions Texture</param>
    /// <param name="normals">The Normals Texture</param>
    /// <param name="albedo">The Albedo Texture</param>
    /// <param name="occlusionRoughnessMetallic">The Occlusion-Roughness-Metallic Texture</param>
    /// <param name="depth">The Depth Texture</param>
    /// <param name="size">The size of the Deffered Buffer</param>
    public class GBufferInfo(int fbo, int positions, int normals, int albedo, int occlusionRoughnessMetallic, int depth, Vector2i size)
    {
        /// <summary>
        /// The OpenGL Framebuffer Object for this Deffered Buffer
        /// </summary>
        public int FBO { get; } = fbo;
        /// <summary>
        /// The OpenGL Texture ID for normals
        /// </summary>
        public int Normals { get; } = normals;
        /// <summary>
        /// The OpenGL Texture ID for albedo
        /// </summary>
        public int Albedos { get; } = albedo;
        /// <summary>
        /// The OpenGL Texture ID for positions
        /// </summary>
        public int Positions { get; } = positions;
        /// <summary>
        /// The OpenGL Texture ID for metallic, roughness, and occlusion
        /// </summary>
        public int OcclusionRoughnessMetallic { get; } = occlusionRoughnessMetallic;
        /// <summary>
        /// The OpenGL Texture ID for depth
        /// </summary>
        public int Depth { get; } = depth;
        /// <summary>
        /// The size of the GBuffer created
        /// </summary>
        public Vector2i Size = size;
    }

    /// <summary>
    /// Returns information about a Shadow Render Buffer Object
    /// </summary>
    /// <param name="fbo">The Framebuffer Object</param>
    /// <param name="depth">The Depth Texture</param>
    /// <param name="size">The size of the Shadow Buffer</param>
    public class ShadowBufferInfo(int fbo, int depth, int size)
    {
        /// <summary>
        /// The OpenGL Framebuffer Object for this SHadow Buffer
        /// </summary>
        public int FBO { get; } = fbo;
        /// <summary>
        /// The OpenGL Texture ID for depth
        /// </summary>
        public int Depth { get; } = depth;
        /// <summary>
        /// The size of the Shadow Texture
        /// </summary>
        public int Size = size;
    }
}
