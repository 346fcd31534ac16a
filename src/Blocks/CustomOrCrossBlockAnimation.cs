/*
 * Animation kinds for custom or cross blocks; BaseBlock defaults to None.
 */
namespace VoxelGame.Blocks;

public enum CustomOrCrossBlockAnimation
{
    None,
    Plant,
    Leaves,
}
