/*
 * Each member's numeric value comes from its position. Air is 0 and each later member is one more,
 * so inserting or reordering members changes the values.
 */
namespace VoxelGame.Engine.Blocks
{
    // This is for backwards compatibility!

    public enum BlockIDs : uint
    {
        Air = 0,
        Grass,
        Dirt,
        Stone,
        OakWoodLog,
        OakLeaves,
        GrassBlades,
        Dandelion,
        OakWoodPlanks,
        CraftingTable,
        WindMill,
        WoodenShaft,
        ShortGrassBlades,
        FlintPile
    }
}
