namespace VoxelGame.Engine
{
    public static class WorldSettings
    {
        /// <summary>
        /// Blocks along each edge of a chunk; equal to Chunk.CHUNK_SIZE.
        /// </summary>
        public const int ChunkSize = 32;
    }
}
