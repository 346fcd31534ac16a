/*
 * Defines the oak sapling, a plant on the default growable blocks with no further growth stage.
 * Its random tick replaces the base plant behaviour. It measures the run of default blocks
 * straight above it and, when that run is at least five blocks long, generates an oak tree at its
 * position. The tree uses a random generator seeded from the tick and the position.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Chunks.Generation;
using VoxelGame.Engine.Items;

namespace VoxelGame.BaseGame.Blocks.Plants {
    /// <summary>
    /// Represents the oak sapling block.
    /// </summary>
    public class OakSapling : PlantBlock {
        /// <inheritdoc />
        public override Identifier Identifier { get; } = BaseContent.OakSaplingBlock;

        /// <inheritdoc />
        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.OakSaplingBlockItem);

        /// <inheritdoc />
        public override Box3 Collider { get; } = new Box3(new Vector3(0.0625f, 0.0f, 0.0625f), new Vector3(0.9375f, 0.9375f, 0.9375f));

        /// <inheritdoc />
        public override BlockModel MeshingModel { get; } = new CrossModel(new[] { "./BaseGame/Blocks/Textures/OakSapling.png", "./BaseGame/Blocks/Textures/OakSapling.png", "./BaseGame/Blocks/Textures/OakSapling.png", "./BaseGame/Blocks/Textures/OakSapling.png" }, CustomOrCrossBlockAnimation.Plant);

        /// <summary>
        /// Initializes a new instance of the <see cref="OakSapling"/> class.
        /// </summary>
        public OakSapling() : base(DefaultGrowableOnBlocks, null, 0f) {
        }

        /// <inheritdoc />
        public override string DisplayName => "Oak Sapling";

        /// <inheritdoc />
        public override void OnRandomTick(Vector3i position, ulong tick) {
            // Starts at 1, so height stays 1 even when the cell directly above is occupied.
            int height = 1;
            // Counts consecutive default blocks above, up to 17; the loop stops at the first other
            // block or failed lookup, leaving height at the last free offset.
            for (int i = 1; i < 18; i++) {
                if (!BlockManager.GetBlock(position + Vector3i.UnitY * i, out Block? block) || block == null || block != BlockManager.GetDefaultBlock()) {
                    break;
                }

                height = i;
            }

            // Needs more than four: if only offsets 1 to 4 are free, height is 4 and nothing
            // happens; a fifth free cell gives height 5 and a tree.
            if (height <= 4) {
                return;
            }

            // The seed mixes tick, X, Y and Z with the multiplier 31, so the same tick and
            // position always give the same tree; int overflow wraps in C#'s default unchecked
            // context.
            System.Random random = new System.Random((((int) tick * 31 * 31 + position.X) * 31 + position.Y) * 31 + position.Z);
            // Passes the measured free height to the generator along with the oak log and oak
            // leaves blocks.
            TreeGenerator.GenerateTree(position, BlockManager.GetBlockByIdentifier(BaseContent.OakWoodLogBlock), BlockManager.GetBlockByIdentifier(BaseContent.OakLeavesBlock), height, random);
        }
    }
}
