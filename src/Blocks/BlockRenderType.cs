/*
 * Ways a block is drawn; Air uses None, leaves Transparent.
 */
namespace VoxelGame.Blocks;

public enum BlockRenderType
{
    None,
    Solid,
    Transparent,
    TransparentSelfBlocking,
    Cross,
    Custom,
}
