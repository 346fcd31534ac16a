using OpenTK.Graphics.OpenGL4;

namespace VoxelGame.Engine.Shaders
{
    /// <summary>
    /// Represents an attribute associated with a vertex shader
    /// </summary>
    public struct VertexAttribute
    {
        /// <summary>
        /// Creates a new VertexAttribute
        /// </summary>
        /// <param name="name">The name of the attribute</param>
        /// <param name="size">The size, in bytes, of the attribute</param>
        /// <param name="type">The type of the attribute</param>
        /// <param name="normalized">Whether the attribute should be normalized</param>
        /// <param name="stride">The GLSL-layout stride</param>
        /// <param name="offset">The offset from the start of the buffer</param>
        public VertexAttribute(string name, int size, VertexAttribPointerType type, bool normalized, int stride, int offset)
        {
            // Values are stored exactly as given and never checked, so a size, stride or offset
            // that does not match the bound buffer layout only shows up when the attribute is
            // bound for drawing.
            Name = name;
            Size = size;
            Type = type;
            Normalized = normalized;
            // Stride is the byte distance between consecutive vertices, and offset is where this
            // attribute starts within one vertex.
            Stride = stride;
            // The setters are private, so an attribute cannot change after construction; build a
            // new one to alter the layout.
            Offset = offset;
        }

        /// <summary>
        /// The name used to identify a shader property in the code
        /// </summary>
        public string Name { readonly get; private set; }
        /// <summary>
        /// The size, in bytes, of the attribute
        /// </summary>
        public int Size { readonly get; private set; }
        /// <summary>
        /// The datatype of the attribute
        /// </summary>
        public VertexAttribPointerType Type { readonly get; private set; }
        /// <summary>
        /// Whether the attribute should be normalized in some way when used
        /// </summary>
        public bool Normalized { readonly get; private set; }
        /// <summary>
        /// THe GLSL-layout stride of the attribute in relation to other attributes
        /// </summary>
        public int Stride { readonly get; private set; }
        /// <summary>
        /// The starting offset of the attribute in bytes
        /// </summary>
        public int Offset { readonly get; private set; }
    }
}
