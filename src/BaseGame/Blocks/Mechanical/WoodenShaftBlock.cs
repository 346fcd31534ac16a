/*
 * Declares a directional wooden shaft block that drops its item without needing a tool. An axe is
 * the effective tool, and breaking costs a durability of 2. It draws a model loaded from a GLB
 * file and creates a WoodenShaftBlockEntity for each placement, passing the rotation along.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using Model = VoxelGame.Engine.Rendering.Model;

namespace VoxelGame.BaseGame.Blocks.Mechanical;

public class WoodenShaftBlock : Block, IBlockEntityProvider
{
    #region Fields
    public override string DisplayName => "Wooden Shaft";

    public override Identifier Identifier { get; } = BaseContent.WoodenShaftBlock;

    /// <summary>
    /// Directional rotation, unlike the cardinal grinder and wind mill; the chosen rotation is
    /// passed unchanged to the entity.
    /// </summary>
    public override RotationAvailability Rotatability => RotationAvailability.Directional;

    public override Hardness MinimumHardness => Hardness.None;

    public override bool RequireToolForDrop => false;

    public override LootTable DefaultLootTable { get; protected set; } =
        new LootTable().AddEntry(BaseContent.WoodenShaftBlockItem, 1, 1f);

    public override MeshModel? GeneralModel { get; protected set; } =
        Model.GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/WoodenShaft.glb");
    #endregion

    public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Axe;

    public override int GetBreakDurability(Vector3i position, ToolType type) => 2;

    public BlockEntity CreateBlockEntity(Vector3i position, byte rotation)
    {
        return new WoodenShaftBlockEntity(position, rotation);
    }
}
