/*
 * A stone block that drops a stone item. It needs at least Flint hardness, and it drops only when
 * broken with a tool. The pickaxe is its effective tool, and its break durability is 3.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.BasicTerrain
{
    public class Stone : Block
    {
        public override Engine.Identifier Identifier { get; } = BaseContent.StoneBlock;
        public override string DisplayName => "Stone";

        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.StoneBlockItem, 1);
        public override BlockModel MeshingModel { get; } = new BlockModel(["./BaseGame/Blocks/Textures/Stone.png", "./BaseGame/Blocks/Textures/Stone.png", "./BaseGame/Blocks/Textures/Stone.png"], true, BlockRenderType.Solid);

        /// <summary>
        /// Flint is the lowest hardness above None, at 2 in the Hardness enum.
        /// </summary>
        public override Hardness MinimumHardness => Hardness.Flint;
        public override bool RequireToolForDrop => true;

        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Pickaxe;

        public override int GetBreakDurability(Vector3i position, ToolType type) => 3;
    }
}
