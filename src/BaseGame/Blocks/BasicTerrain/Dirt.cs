/*
 * A dirt block that can be dug with a shovel and drops a dirt item. On each random tick it turns
 * into grass when the block above it is not solid and a nearby sampled block is the grass block.
 * Initialize must run before random ticks, because it resolves the grass block that the spreading
 * compares against. OnRandomTick seeds its random numbers from the tick and the position, and
 * hands those numbers to GetRandomBlockAroundPosition, which picks the cells to sample.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.BasicTerrain
{
    public class Dirt : Block
    {
        /// <summary>
        /// These 24 offsets fill the 3x3x3 cube around the block, leaving out the block itself and
        /// the cells straight above and below it, (0,1,0) and (0,-1,0).
        /// </summary>
        private static readonly Vector3i[] _aroundBlockMinusAboveBelow =
        [
            // Below
            new(-1, -1, -1),
            new(0, -1, -1), 
            new(1, -1, -1),
            new(-1, -1, 0),
            new(1, -1, 0),
            new(-1, -1, 1),
            new(0, -1, 1), 
            new(1, -1, 1),
            
            // Same layer.
            new(-1, 0, -1),
            new(0, 0, -1), 
            new(1, 0, -1),
            new(-1, 0, 0),
            new(1, 0, 0),
            new(-1, 0, 1),
            new(0, 0, 1), 
            new(1, 0, 1),
            
            // Above
            new(-1, 1, -1),
            new(0, 1, -1), 
            new(1, 1, -1),
            new(-1, 1, 0),
            new(1, 1, 0),
            new(-1, 1, 1),
            new(0, 1, 1), 
            new(1, 1, 1)
        ];

        public override Engine.Identifier Identifier { get; } = BaseContent.DirtBlock;
        public override string DisplayName => "Dirt";

        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.DirtBlockItem, 1);

        public override BlockModel MeshingModel { get; } = new BlockModel(["./BaseGame/Blocks/Textures/Dirt.png", "./BaseGame/Blocks/Textures/Dirt.png", "./BaseGame/Blocks/Textures/Dirt.png"], true, BlockRenderType.Solid);

        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Shovel;

        public override int GetBreakDurability(Vector3i position, ToolType type) => 2;
        
        /// <summary>
        /// This stays null until Initialize runs, and OnRandomTick does nothing while it is null.
        /// </summary>
        private Block _spreadableFrom;

        public override void Initialize()
        {
            base.Initialize();

            _spreadableFrom = BlockManager.GetBlockByIdentifier(BaseContent.GrassBlock);
        }

        public override void OnRandomTick(Vector3i position, ulong tick)
        {
            if (_spreadableFrom == null)
            {
                return;
            }

            // The block counts as covered only when the block above has a meshing model, that
            // model has at least one entry, and its first entry renders as Solid. Air has a null
            // model, so dirt under air can still spread.
            BlockManager.GetBlock(position + Vector3i.UnitY, out var topBlock);
            if (topBlock != null && topBlock.MeshingModel != null && topBlock.MeshingModel.AvailableModels.Length > 0 && topBlock.MeshingModel.AvailableModels[0].RenderType == BlockRenderType.Solid)
            {
                return;
            }

            // Equal tick and position values give the same seed and the same samples. For example,
            // tick 1 at position (2,3,4) gives ((961+2)*31+3)*31+4 = 925540.
            int seed = ((((int)tick * 31) * 31 + position.X) * 31 + position.Y) * 31 + position.Z;
            Random rand = new Random(seed);

            // This takes up to eight samples, which may repeat cells. It stops at the first grass
            // block, compared by reference to the registered instance.
            for (int i = 0; i < 8; i++)
            {
                if (GetRandomBlockAroundPosition(rand, position, out var pos, out var block) && ReferenceEquals(block, _spreadableFrom))
                {
                    BlockManager.ReplaceBlock(position, _spreadableFrom);
                    break;
                }
            }
        }

        /// <summary>
        /// This picks one of the 24 offsets (Next(0, 24) yields 0 to 23) and returns GetBlock's
        /// result. The out block can be null, so callers check both the result and the instance.
        /// </summary>
        private static bool GetRandomBlockAroundPosition(Random random, Vector3i position, out Vector3i blockPosition, out Block? block)
        {
            blockPosition = position + _aroundBlockMinusAboveBelow[random.Next(0, _aroundBlockMinusAboveBelow.Length)];

            return BlockManager.GetBlock(blockPosition, out block);
        }
    }
}
