namespace VoxelGame.Engine.Shaders
{
    /// <summary>
    /// Holds the list of vertex attributes for a shader.
    /// </summary>
    public struct VertexAttributes
    {
        public VertexAttributes(params VertexAttribute[] attributes)
        {
            Attributes = attributes;
        }

        /// <summary>
        /// Data passed to the Vertex Shader.
        /// </summary>
        public VertexAttribute[] Attributes { readonly get; private set; }
    }
}
