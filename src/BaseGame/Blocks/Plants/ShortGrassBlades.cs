/*
 * Defines short grass blades, a low plant whose collider is 0.375 tall and inset 0.15 on each
 * side. A knife is the only effective tool and the only tool with a break durability above zero.
 * Breaking the plant with a knife swaps the usual grass blade drop for a fiber item through
 * DetermineLootTable. The plant never moves to another growth stage.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.Plants {

    /// <summary>
    /// Represents the short grass blades block.
    /// </summary>
    public class ShortGrassBlades : PlantBlock {
        /// <inheritdoc />
        public override Identifier Identifier { get; } = BaseContent.ShortGrassBladesBlock;

        /// <inheritdoc />
        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.ShortGrassBladesBlockItem);

        /// <summary>
        /// Drop table used only when the breaking tool is a knife.
        /// </summary>
        private LootTable _knifeDropTable { get; } = new LootTable().AddEntry(BaseContent.FiberItem);

        /// <inheritdoc />
        public override Box3 Collider { get; } = new Box3(new Vector3(0.15f, 0f, 0.15f), new Vector3(0.85f, 0.375f, 0.85f));
        
        /// <inheritdoc />
        public override BlockModel MeshingModel { get; } = new CrossModel(new[] { "./BaseGame/Blocks/Textures/ShortGrassPlant.png", "./BaseGame/Blocks/Textures/ShortGrassPlant.png", "./BaseGame/Blocks/Textures/ShortGrassPlant.png", "./BaseGame/Blocks/Textures/ShortGrassPlant.png" }, CustomOrCrossBlockAnimation.Plant);

        /// <summary>
        /// Initializes a new instance of the <see cref="ShortGrassBlades"/> class.
        /// </summary>
        public ShortGrassBlades() : base(DefaultGrowableOnBlocks, null, 0f) {
        }

        /// <inheritdoc />
        public override string DisplayName => "Short Grass Blade";
        
        /// <inheritdoc />
        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) {
            // The knife is the only effective tool type.
            return toolType == ToolType.Knife;
        }

        /// <inheritdoc />
        public override int GetBreakDurability(Vector3i position, ToolType type) {
            // A knife gives 1; every other tool type, including values not listed here, gives 0.
            return type switch {
                ToolType.None => 0,
                ToolType.Axe => 0,
                ToolType.Pickaxe => 0,
                ToolType.Shovel => 0,
                ToolType.Hoe => 0,
                ToolType.Knife => 1,
                _ => 0,
            };
        }
        
        /// <inheritdoc />
        protected override LootTable DetermineLootTable(ToolType toolType, bool wasPlayer) {
            // A knife selects the fiber table; every other tool type, listed or not, gets the
            // default table, and wasPlayer is not read.
            return toolType switch {
                ToolType.None => DefaultLootTable,
                ToolType.Axe => DefaultLootTable,
                ToolType.Pickaxe => DefaultLootTable,
                ToolType.Shovel => DefaultLootTable,
                ToolType.Hoe => DefaultLootTable,
                ToolType.Knife => _knifeDropTable,
                _ => DefaultLootTable,
            };
        }
    }
}
