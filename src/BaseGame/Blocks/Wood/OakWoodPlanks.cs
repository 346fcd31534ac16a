/*
 * Defines oak planks, a cube that uses one plank texture in all three texture slots and drops
 * itself. The axe is the effective tool and durability is 4.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.Wood;

public class OakWoodPlanks : Block
{
    public override Identifier Identifier { get; } = BaseContent.OakWoodPlanksBlock;
    public override string DisplayName => "Oak Planks";
    public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.OakWoodPlanksBlockItem, 1, 1f);

    public override BlockModel MeshingModel { get; } = new([
        "./BaseGame/Blocks/Textures/OakWoodPlank.png",
        "./BaseGame/Blocks/Textures/OakWoodPlank.png",
        "./BaseGame/Blocks/Textures/OakWoodPlank.png"
    ], true);

    public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Axe;
    /// <summary>
    /// Durability matches the oak log and beam.
    /// </summary>
    public override int GetBreakDurability(Vector3i position, ToolType type) => 4;
    
}
