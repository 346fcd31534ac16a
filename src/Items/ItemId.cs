/*
 * Item identifiers; blocks name the item they drop through these values.
 */
namespace VoxelGame.Items;

public enum ItemId
{
    Invalid = 0,
    Grass = 1,
    Dirt = 2,
    Stone = 3,
    OakWoodLog = 4,
    OakLeaves = 5,
    GrassBlades = 6,
    Dandelion = 7,
    OakWoodPlanks = 8,
    Stick = 9,
    WoodenAxe = 10,
    WoodenShovel = 11,
    WoodenPickaxe = 12,
    WoodenSword = 13,
    CraftingTable = 14,
}
