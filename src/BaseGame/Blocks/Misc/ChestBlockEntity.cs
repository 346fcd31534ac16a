/*
 * Holds a chest's 27-slot inventory and draws the chest each frame. It animates the model's second
 * child node and, while that animation is above zero, also draws the stored items. OpenUI sets the
 * open flag and shows a ChestMenu, and OnUIClosed clears it. Render moves the animation progress
 * toward 1 or 0 by the frame delta, clamped to that range. The inventory is saved and loaded with
 * the base block data and is dropped at the block centre when the entity is destroyed.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.BaseGame.UIMenus;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;
using VoxelGame.Engine.UI;

namespace VoxelGame.BaseGame.Blocks.Misc {
    /// <summary>
    /// The block entity class for single chests.
    /// </summary>
    public class ChestBlockEntity : BlockEntity, IContainerBlockEntity, IRenderingBlockEntity {
        /// <summary>
        /// Set by OpenUI and cleared by OnUIClosed; Render reads it to choose the direction of the
        /// animation.
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// Kept within 0 to 1 by the clamps in Render; at 0 the child node is not rotated and no
        /// items are drawn.
        /// </summary>
        private float _animationProgress;
        public EntityInventory Inventory { get; } = new EntityInventory(27);
        public string ContainerName => "Chest";

        /// <inheritdoc />
        public ChestBlockEntity(Vector3i blockPosition, byte rotation) : base(blockPosition, rotation) {
        }

        public override Identifier Identifier => BaseContent.ChestBlockEntity;

        public void Render(double timeDelta, double globalTime) {
            // Cubic ease-in-out on 0 to 1, so the rotation starts and ends slowly: x = 0.25 gives
            // 0.0625, x = 0.5 gives 0.5 and x = 1 gives 1.
            float EaseInOutCubic(float x) => (float)(x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2);
            
            if (_isOpen && _animationProgress < 1f) {
                _animationProgress += (float)timeDelta;
                _animationProgress = MathF.Min(MathF.Max(_animationProgress + (float)timeDelta, 0.0f), 1.0f);
            } else if (!_isOpen && _animationProgress > 0f) {
                _animationProgress -= (float)timeDelta;
                _animationProgress = MathF.Min(MathF.Max(_animationProgress - (float)timeDelta, 0.0f), 1.0f);
            }
            
            float rotationY = 0f;
            // Maps the stored rotation to a yaw in degrees; a rotation of 5 gives 5 % 4 = 1, so
            // 180 degrees.
            switch (Rotation % 4) {
                case 0: rotationY = -90f; break;
                case 1: rotationY = 180f; break;
                case 2: rotationY = +90f; break;
                case 3: rotationY = 0f; break;
            }
            
            MeshModel model = GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/Chest.glb").CopyWithNewMaterialTextures(new Dictionary<string, Material>());
            // Turns the second child about Z by the eased progress times 45 degrees, applied
            // before its existing transform; progress 0.5 gives 22.5 degrees.
            model.Children[1].DefaultTransform = Matrix4.CreateRotationZ(MathHelper.DegreesToRadians(EaseInOutCubic(_animationProgress) * 45)) * model.Children[1].DefaultTransform;
            // Rotates about the local origin first, then moves the model to the block centre,
            // which is BlockPosition plus 0.5 on each axis.
            Matrix4 transform = Matrix4.CreateRotationY(MathHelper.DegreesToRadians(rotationY)) * Matrix4.CreateTranslation((Vector3) BlockPosition + Vector3.One / 2);
            model.QueueRenderables(transform, null);

            // items
            if (_animationProgress > 0f) {
                for (int i = 0; i < Inventory.TotalSlots; i++) {
                    EntityInventory.Slot slot = Inventory.GetSlot(i);
                    if (slot.Item != null && slot.ItemCount > 0) {
                        // Lays the 27 slots out as a 3 by 3 by 3 grid with 0.2 spacing around the
                        // centre, each run of nine slots forming one height layer. Slot 0 gives
                        // (-0.2, -0.2, -0.2), slot 13 gives (0, 0, 0) and slot 26 gives (0.2, 0.2,
                        // 0.2).
                        Vector3 offset = new Vector3(i / 3 % 3 - 1, i / 9 - 1, i % 3 - 1) * 0.2f;
                        // Items are drawn at half their render scale and then turned by the
                        // chest's yaw, so the grid rotates with the block.
                        slot.Item.WorldModel?.QueueRenderables(
                            Matrix4.CreateTranslation(slot.Item.WorldOffset) *
                            Matrix4.CreateScale(slot.Item.RenderScale * 0.5f) *
                            Matrix4.CreateTranslation(offset) *
                            Matrix4.CreateRotationY(MathHelper.DegreesToRadians(rotationY)) * Matrix4.CreateTranslation(BlockPosition.ToVector3() + Vector3.One / 2), null);
                    }
                }
            }
        }

        public void OpenUI(PlayerEntity player) {
            _isOpen = true;
            UIManager.ShowUIWindow(new ChestMenu(player, this));
        }
        
        public void OnUIClosed() {
            _isOpen = false;
        }

        public override void OnDestroyed() {
            base.OnDestroyed();
            // Spills the stored stacks at the block centre, passing an upward vector of 0.25.
            Inventory.DropContents(BlockPosition.ToVector3() + Vector3.One / 2.0f, Vector3.UnitY * 0.25f);
        }
        
        public override void SaveBlockData(StateStorage blockStateBuilder) {
            base.SaveBlockData(blockStateBuilder);
            
            // The inventory is written after the base block data; LoadBlockData reads it back in
            // the same order.
            Inventory.Save(blockStateBuilder);
        }

        public override void LoadBlockData(StateStorage blockStateLoader) {
            base.LoadBlockData(blockStateLoader);
            
            Inventory.Load(blockStateLoader);
        }
    }
}
