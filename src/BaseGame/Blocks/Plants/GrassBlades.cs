/*
 * Defines the grass blades plant, whose drop depends on the tool: a knife yields fiber, and any
 * other tool yields the grass blades item.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.Plants
{
    public class GrassBlades : PlantBlock
    {
        public override Identifier Identifier { get; } = BaseContent.GrassBladesBlock;
        public override string DisplayName => "Grass Blade";

        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.GrassBladesBlockItem, 1, 1f);
        private LootTable _knifeDropTable { get; } = new LootTable().AddEntry(BaseContent.FiberItem, 1, 1f);

        /// <summary>
        /// A 0.7-wide footprint centred in the block and 0.6875 (11/16) tall.
        /// </summary>
        public override Box3 Collider { get; } = new(new Vector3(0.15f, 0f / 16f, 0.15f), new Vector3(0.85f, 0.6875f, 0.85f));

        public override BlockModel MeshingModel { get; } = new CrossModel([
                "./BaseGame/Blocks/Textures/GrassPlant.png",
                "./BaseGame/Blocks/Textures/GrassPlant.png",
                "./BaseGame/Blocks/Textures/GrassPlant.png",
                "./BaseGame/Blocks/Textures/GrassPlant.png"
            ], CustomOrCrossBlockAnimation.Plant);

        public GrassBlades() : base(DefaultGrowableOnBlocks) { }

        /// <summary>
        /// Only a knife counts as effective. Durability is 1 for a knife and 0 for every other tool
        /// type, including none.
        /// </summary>
        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Knife;

        public override int GetBreakDurability(Vector3i position, ToolType type) => type switch
        {
            ToolType.None => 0,
            ToolType.Knife => 1,
            _ => 0
        };

        /// <summary>
        /// The knife table replaces the default one entirely, so a knife gives fiber but no grass
        /// blades item.
        /// </summary>
        protected override LootTable DetermineLootTable(ToolType toolType, bool wasPlayer) => toolType switch
        {
            ToolType.Knife => _knifeDropTable,
            _ => DefaultLootTable
        };
    }
}
