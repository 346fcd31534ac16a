/*
 * A sand block that drops a sand item and is dug best with a shovel. Its break durability is 3,
 * one more than dirt and grass.
 */
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.BasicTerrain
{
    public class Sand : Block
    {
        public override Engine.Identifier Identifier { get; } = BaseContent.SandBlock;
        public override string DisplayName => "Sand";
        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.SandBlockItem, 1);
        public override BlockModel MeshingModel { get; } = new BlockModel(["./BaseGame/Blocks/Textures/Sand.png", "./BaseGame/Blocks/Textures/Sand.png", "./BaseGame/Blocks/Textures/Sand.png"], true, BlockRenderType.Solid);

        /// <summary>
        /// Only the shovel counts as the effective tool. Every other tool type returns false.
        /// </summary>
        public override bool IsEffectiveTool(OpenTK.Mathematics.Vector3i position, ToolType toolType) => toolType == ToolType.Shovel;

        public override int GetBreakDurability(OpenTK.Mathematics.Vector3i position, ToolType type) => 3;
    }
}
