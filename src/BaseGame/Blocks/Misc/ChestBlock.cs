/*
 * Defines the chest block, a cardinally rotatable block drawn from a glTF model. Its collider is
 * inset one sixteenth on each side and is 0.875 tall. Each placed chest gets a ChestBlockEntity
 * from CreateBlockEntity, and that entity holds the items. Player interaction is passed to the
 * entity to open its menu. The block drops the chest item with RequireToolForDrop left false.
 */
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;
using OpenTK.Mathematics;

namespace VoxelGame.BaseGame.Blocks.Misc {
    /// <summary>
    /// The block class for chest blocks.
    /// </summary>
    public class ChestBlock : Block, IBlockEntityProvider {
        /// <inheritdoc />
        public override Identifier Identifier { get; } = BaseContent.ChestBlock;

        /// <inheritdoc />
        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.ChestBlockItem);

        /// <inheritdoc />
        public override Box3 Collider { get; } = new Box3(new Vector3(0.0625f, 0f, 0.0625f), new Vector3(0.9375f, 0.875f, 0.9375f));

        /// <inheritdoc />
        public override MeshModel GeneralModel { get; protected set; } = GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/Chest.glb");

        /// <inheritdoc />
        public override string DisplayName => "Chest";

        /// <inheritdoc />
        public override RotationAvailability Rotatability => RotationAvailability.Cardinal;

        /// <inheritdoc />
        public override bool RequireToolForDrop { get; protected set; } = false;

        /// <inheritdoc />
        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) {
            // The axe is the only effective tool type; every other tool type, including none,
            // returns false.
            return toolType == ToolType.Axe;
        }

        /// <inheritdoc />
        public override int GetBreakDurability(Vector3i position, ToolType type) {
            // Durability is 4 for every tool type and position.
            return 4;
        }

        /// <summary>
        /// Called with the placed block's position and rotation; the new entity keeps both for
        /// rendering and saving.
        /// </summary>
        public BlockEntity CreateBlockEntity(Vector3i position, byte rotation) {
            return new ChestBlockEntity(position, rotation);
        }

        public override bool OnPlayerInteracted(PlayerEntity player, Vector3i position, ToolType heldTool) {
            // Looks up the entity that CreateBlockEntity made for this position and opens its
            // chest menu for the player, then returns true for every interaction.
            var blockEntity = (GetBlockEntity(position) as ChestBlockEntity)!;
            blockEntity.OpenUI(player);
            return true;
        }
    }
}
