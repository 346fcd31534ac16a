namespace VoxelGame.Engine.Blocks
{
    /// <summary>
    /// Block entities that receive game ticks through Tick.
    /// </summary>
    public interface ITickingBlockEntity
    {
        /// <summary>
        /// Called when the Entity is loaded in.
        /// </summary>
        public void Tick(ulong tick);
    }
}
