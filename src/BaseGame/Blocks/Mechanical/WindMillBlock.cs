/*
 * Declares a wind mill block that rotates to the four cardinal directions and drops its own item
 * without needing a tool. It uses a solid block model with six textures. It creates a
 * WindMillBlockEntity for the placed rotation.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;

namespace VoxelGame.BaseGame.Blocks.Mechanical;

public class WindMillBlock : Block, IBlockEntityProvider
{
    #region Fields
    public override string DisplayName => "Wind Mill";

    public override Identifier Identifier { get; } = BaseContent.WindMillBlock;

    public override RotationAvailability Rotatability => RotationAvailability.Cardinal;

    public override Hardness MinimumHardness => Hardness.None;

    public override bool RequireToolForDrop => false;

    public override LootTable DefaultLootTable { get; protected set; } =
        new LootTable().AddEntry(BaseContent.WindMillBlockItem, 1, 1f);

    /// <summary>
    /// Six texture paths in the order BlockModel expects; the side texture and the oak plank
    /// texture each appear twice.
    /// </summary>
    public override BlockModel MeshingModel { get; } = new(
        [
            "./BaseGame/Blocks/Textures/WindMillFront.png",
            "./BaseGame/Blocks/Textures/WindMillBack.png",
            "./BaseGame/Blocks/Textures/WindMillSide.png",
            "./BaseGame/Blocks/Textures/WindMillSide.png",
            "./BaseGame/Blocks/Textures/OakWoodPlank.png",
            "./BaseGame/Blocks/Textures/OakWoodPlank.png"
        ],
        false,
        BlockRenderType.Solid);
    #endregion

    public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Axe;

    /// <summary>
    /// Axes are effective, and breaking costs a durability of 4 whatever the tool.
    /// </summary>
    public override int GetBreakDurability(Vector3i position, ToolType type) => 4;

    public BlockEntity CreateBlockEntity(Vector3i position, byte rotation)
    {
        return new WindMillBlockEntity(position, rotation);
    }
}
