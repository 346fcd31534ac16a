/*
 * Implemented by multi-cell blocks such as BasicWorkBench. They report every absolute cell a
 * placement would occupy and draw a preview tinted by whether it can be built.
 */
using OpenTK.Mathematics;

namespace VoxelGame.Engine.Blocks
{
    public interface IBlockConstruct
    {
        public Vector3i[] GetUsedPositions(Vector3i position, byte rotation);
        public void RenderGhost(Vector3i position, byte rotation, bool buildable);
    }
}
