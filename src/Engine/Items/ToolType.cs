namespace VoxelGame.Engine.Items
{
    /// <summary>
    /// Different tool types that are passed into the block masks.
    /// </summary>
    public enum ToolType
    {
        /// <summary>
        /// None is passed when a block is broken with no tool, as FlintPile does.
        /// </summary>
        None,
        Shovel,
        Pickaxe,
        Axe,
        Hoe,
        Knife,
        Sword
    }
}
