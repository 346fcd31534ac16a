/*
 * Defines the crude furnace, a two-block-tall construct that occupies its own cell and the cell
 * above. Placement previews come from RenderGhost, which draws the general model with a texture
 * showing whether the spot is buildable. Each placed furnace gets a CrudeFurnaceBlockEntity whose
 * filler offset matches the upper cell, and player interaction opens that entity's menu. A pickaxe
 * is the only effective tool, and RequireToolForDrop is set.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;
using VoxelGame.Engine.UI;

namespace VoxelGame.BaseGame.Blocks.Misc {
    /// <summary>
    /// The block class for furnaces.
    /// </summary>
    public class CrudeFurnaceBlock : Block, IBlockConstruct, IBlockEntityProvider {
        /// <inheritdoc />
        public override Identifier Identifier { get; } = BaseContent.CrudeFurnaceBlock;

        /// <inheritdoc />
        public override bool RequireToolForDrop { get; protected set; } = true;

        /// <inheritdoc />
        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.CrudeFurnaceBlockItem);

        /// <inheritdoc />
        public override MeshModel GeneralModel { get; protected set; } = GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/CrudeFurnace.glb");

        /// <inheritdoc />
        public override string DisplayName => "Crude Furnace";

        /// <inheritdoc />
        public override RotationAvailability Rotatability => RotationAvailability.Cardinal;

        /// <inheritdoc />
        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) {
            // The pickaxe is the only effective tool type.
            return toolType == ToolType.Pickaxe;
        }

        /// <inheritdoc />
        public override int GetBreakDurability(Vector3i position, ToolType type) {
            // Durability is 6 for every tool and position, higher than the chest's 4.
            return 6;
        }

        /// <inheritdoc />
        public override bool RequestsAdditionalCustomRender => true;

        /// <summary>
        /// Returns absolute cells: a furnace at (4, 10, 2) uses (4, 10, 2) and (4, 11, 2), whatever
        /// the rotation.
        /// </summary>
        public Vector3i[] GetUsedPositions(Vector3i position, byte rotation) {
            return [
                position,
                position + Vector3i.UnitY
            ];
        }

        public void RenderGhost(Vector3i position, byte rotation, bool buildable) {
            // rotationX is never changed, so the X rotation below is always zero degrees.
            float rotationX = 0f;
            float rotationY = 0f;
            // Uses the same rotation-to-yaw mapping as the block entity's Render, so the ghost
            // faces the way the placed furnace will be drawn.
            switch (rotation % 4) {
                case 0: rotationY = -90f; break;
                case 1: rotationY = 180f; break;
                case 2: rotationY = +90f; break;
                case 3: rotationY = 0f; break;
            }
            
            // Chooses the valid or invalid construct sprite from buildable and queues the model at
            // the cell centre with that material in place of the model's own.
            GeneralModel?.QueueRenderables(Matrix4.CreateRotationX(MathHelper.DegreesToRadians(rotationX)) * Matrix4.CreateRotationY(MathHelper.DegreesToRadians(rotationY)) * Matrix4.CreateTranslation((Vector3) position + Vector3.One / 2), new Material("Construct Ghost", Renderer.StandardShader, UISprites.Get(buildable ? UISpriteID.ConstructValid : UISpriteID.ConstructInvalid), UISprites.Get(UISpriteID.Blank), null, 0f, 1f, 1f, 0f, false));
        }
        
        public BlockEntity CreateBlockEntity(Vector3i position, byte rotation) {
            // Unlike GetUsedPositions, these offsets are relative to the furnace position; UnitY
            // names the same upper cell.
            Vector3i[] fillerPositions = {
                Vector3i.UnitY,
            };
            return new CrudeFurnaceBlockEntity(position, rotation, fillerPositions);
        }

        public override bool OnPlayerInteracted(PlayerEntity player, Vector3i position, ToolType heldTool) {
            // Opens the furnace menu held by this position's entity and returns true for every
            // interaction.
            var blockEntity = (GetBlockEntity(position) as CrudeFurnaceBlockEntity)!;
            blockEntity.OpenUI(player);
            return true;
        }
    }
}
