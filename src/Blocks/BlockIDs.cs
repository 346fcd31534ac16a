/*
 * Numeric block identifiers; BlockManager registers one block per value.
 */
namespace VoxelGame.Blocks;

public enum BlockIDs : uint
{
    Air = 0,
    Grass = 1,
    Dirt = 2,
    Stone = 3,
    OakWoodLog = 4,
    OakLeaves = 5,
    GrassBlades = 6,
    Dandelion = 7,
    OakWoodPlanks = 8,
    CraftingTable = 9,
}
