using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.Plants {
    /// <summary>
    /// Blocks like plants or mossy rocks, which are non-full blocks and typically grow on top of other blocks.
    /// </summary>
    public abstract class PlantBlock : Block {
        /// <summary>
        /// The block identifiers plants can grow on by default.
        /// </summary>
        public static readonly Identifier[] DefaultGrowableOnBlocks = new[] { BaseContent.GrassBlock, BaseContent.DirtBlock };
        
        /// <inheritdoc />
        public override MeshModel GeneralModel { get; protected set; }

        /// <inheritdoc />
        public override RotationAvailability Rotatability => RotationAvailability.None;

        /// <inheritdoc />
        public override int GetBreakDurability(Vector3i position, ToolType type) => 0;

        /// <inheritdoc />
        public override PhysicsInteraction PhysicsInteraction => PhysicsInteraction.Interactable;
        
        /// <summary>
        /// The block identifiers this plant can grow on.
        /// </summary>
        public Identifier[] GrowableOnBlocks { get; }
        
        /// <summary>
        /// The next growth stage block to transform into, if this has one.
        /// </summary>
        protected Identifier? NextGrowthStageBlock { get; set; }
        
        /// <summary>
        /// The chance of this plant to grow on a random tick update, if <see cref="NextGrowthStageBlock"/> is not null.
        /// </summary>
        protected float ChanceToGrowOnRandomTick { get; set; }

        protected PlantBlock(Identifier[] growableOn, Identifier? nextGrowthStage = null, float chanceToGrowOnRandomTick = 0f) {
            GrowableOnBlocks = growableOn;
            NextGrowthStageBlock = nextGrowthStage;
            ChanceToGrowOnRandomTick = chanceToGrowOnRandomTick;
        }

        /// <inheritdoc />
        public override void OnNearbyUpdate(Vector3i position, Block trigger, Vector3i triggerOffset, string? triggeredEvent) {
            // When the block directly below reports it was destroyed, the plant breaks at once
            // without checking what replaced it.
            if (triggerOffset == -Vector3i.UnitY && triggeredEvent == BaseGameEvents.BlockDestroyed) {
                BlockManager.BreakBlock(position, ToolType.None, Hardness.None, null);
                return;
            }
            
            // check if block still growable
            if (!BlockManager.GetBlock(position - Vector3i.UnitY, out Block? blockBelow) || blockBelow == null) {
                return;
            }

            // Any ground not listed in GrowableOnBlocks breaks the plant, which lets a changed
            // block below remove it even when it was not destroyed.
            if (!GrowableOnBlocks.Contains(blockBelow.Identifier)) {
                BlockManager.BreakBlock(position, ToolType.None, Hardness.None, null);
            }
        }

        /// <inheritdoc />
        public override void OnRandomTick(Vector3i position, ulong tick) {
            // Growth needs a next stage, a positive chance, and a roll below that chance; a chance
            // of 0.25 grows on about one tick in four.
            if (!NextGrowthStageBlock.HasValue || ChanceToGrowOnRandomTick <= 0f || _random.NextSingle() >= ChanceToGrowOnRandomTick) {
                return;
            }
            
            // The plant is swapped for its next stage in place, so the new block handles any later
            // growth.
            BlockManager.ReplaceBlock(position, BlockManager.GetBlockByIdentifier(NextGrowthStageBlock.Value), 0);
        }
    }
}
