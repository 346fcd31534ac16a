using VoxelGame.Engine.Chunks;

namespace VoxelGame.Engine
{
    /// <summary>
    /// World-wide hooks. They are plain delegate fields that start with an empty handler, so the
    /// world can invoke them directly and subscribers add themselves with +=.
    /// </summary>
    public static class GlobalEvents
    {
        /// <summary>
        /// Only for a freshly generated world, before OnWorldLoaded.
        /// </summary>
        public static Action<World> OnWorldCreated = _ => { };
        public static Action<World> OnWorldLoaded = _ => { };
        /// <summary>
        /// After the final save, before the chunks are released.
        /// </summary>
        public static Action<World> OnWorldUnloading = _ => { };
        /// <summary>
        /// Once per fixed tick, after every chunk has ticked; carries the tick number.
        /// </summary>
        public static Action<ulong> OnWorldTick = _ => { };
    }
}
