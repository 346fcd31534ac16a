/*
 * Event name strings that are passed as triggeredEvent to OnNearbyUpdate. FlintPile compares
 * against BlockDestroyed to break when its support goes.
 */
namespace VoxelGame.Engine.Blocks
{
    public static class BaseGameEvents
    {
        public const string BlockPlaced = "base:placed";
        public const string BlockDestroyed = "base:destroyed";
        public const string Interacted = "base:interacted";
        public const string BlockUpdated = "base:updated";
    }
}
