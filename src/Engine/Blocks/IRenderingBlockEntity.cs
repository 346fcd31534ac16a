/*
 * Implemented by block entities that queue their own drawing each frame. WoodenShaftBlockEntity
 * uses globalTime to spin its model.
 */
namespace VoxelGame.Engine.Blocks
{
    public interface IRenderingBlockEntity
    {
        public void Render(double timeDelta, double globalTime);
    }
}
