/*
 * Defines the dandelion plant block. It drops its own item, renders as a plant-animated cross
 * built from one repeated texture, and can be placed on the base class's default growable blocks.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.Plants
{
    public class Dandelion : PlantBlock
    {
        public override Identifier Identifier { get; } = BaseContent.DandelionBlock;
        public override string DisplayName => "Dandelion";

        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.DandelionBlockItem, 1, 1f);

        public override BlockModel MeshingModel { get; } = new CrossModel([
                "./BaseGame/Blocks/Textures/DandelionPlant.png",
                "./BaseGame/Blocks/Textures/DandelionPlant.png",
                "./BaseGame/Blocks/Textures/DandelionPlant.png",
                "./BaseGame/Blocks/Textures/DandelionPlant.png"
            ], CustomOrCrossBlockAnimation.Plant);


        /// <summary>
        /// A thin centred stalk, 0.35 wide on X and Z and 10/16 of a block tall.
        /// </summary>
        public override Box3 Collider { get; } = new(new Vector3(0.325f, 0f / 16f, 0.325f), new Vector3(0.675f, 10f / 16f, 0.675f));

        public Dandelion() : base(DefaultGrowableOnBlocks) { }
    }
}
