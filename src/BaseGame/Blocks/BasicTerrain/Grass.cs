/*
 * A grass block that drops dirt and is dug best with a shovel. It turns into the dirt block when a
 * solid block sits on top of it. This is checked on random ticks and again whenever the block
 * above reports an update. Initialize resolves the dirt block, and both paths do nothing until it
 * has run.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.BasicTerrain
{
    public class Grass : Block
    {
        public override Engine.Identifier Identifier { get; } = BaseContent.GrassBlock;
        public override string DisplayName => "Grass";
        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.DirtBlockItem, 1);
        public override BlockModel MeshingModel { get; } = new BlockModel(["./BaseGame/Blocks/Textures/GrassSide.png", "./BaseGame/Blocks/Textures/GrassTop.png", "./BaseGame/Blocks/Textures/Dirt.png"], true, BlockRenderType.Solid);

        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Shovel;

        public override int GetBreakDurability(Vector3i position, ToolType type) => 2;

        /// <summary>
        /// This is set by Initialize to the registered dirt block. Null means no conversion
        /// happens.
        /// </summary>
        private Block _convertsTo;

        public override void Initialize()
        {
            base.Initialize();

            _convertsTo = BlockManager.GetBlockByIdentifier(BaseContent.DirtBlock);
        }

        public override void OnRandomTick(Vector3i position, ulong tick)
        {
            if (_convertsTo == null)
            {
                return;
            }

            // The test for solid matches Dirt's: the block above needs a non-null model whose
            // first available model renders as Solid.
            BlockManager.GetBlock(position + Vector3i.UnitY, out var topBlock);
            if (topBlock != null && topBlock.MeshingModel != null && topBlock.MeshingModel.AvailableModels.Length > 0 && topBlock.MeshingModel.AvailableModels[0].RenderType == BlockRenderType.Solid)
            {
                BlockManager.ReplaceBlock(position, _convertsTo);
            }
        }

        /// <summary>
        /// Only updates from the cell directly above, offset (0,1,0), are considered, whatever the
        /// event name. The trigger block itself is then tested for solidity.
        /// </summary>
        public override void OnNearbyUpdate(Vector3i position, Block trigger, Vector3i triggerOffset, string triggeredEvent)
        {
            if (triggerOffset != Vector3i.UnitY)
            {
                return;
            }
            
            if (_convertsTo == null)
            {
                return;
            }

            if (trigger.MeshingModel != null && trigger.MeshingModel.AvailableModels.Length > 0 && trigger.MeshingModel.AvailableModels[0].RenderType == BlockRenderType.Solid)
            {
                BlockManager.ReplaceBlock(position, _convertsTo);
            }
        }
    }
}
