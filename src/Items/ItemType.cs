/*
 * Item categories, distinguishing block items, plain items and tools.
 */
namespace VoxelGame.Items;

public enum ItemType
{
    Block,
    PureItem,
    Tool,
}
