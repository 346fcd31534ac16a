/*
 * The three kinds an item can be: an item that places a block, a plain item, or a tool.
 */
namespace VoxelGame.Engine.Items
{
    public enum ItemType
    {
        BlockItem,
        Item,
        ToolItem
    }
}
