/*
 * Runs a three-slot furnace: slot 0 holds the input, slot 1 the fuel and slot 2 the output. Tick
 * picks a single-ingredient recipe for the input at the crude furnace crafting station. It burns
 * one fuel item whenever the burn counter is empty and a recipe can proceed, and advances a
 * 600-tick cooking counter while fuel burns. Render draws the fuel low in the furnace, with the
 * input above it, or the output when the input is empty. Both counters and the inventory are saved
 * with the block data, and GetCookProgress and GetBurnProgress expose them as ratios.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.BaseGame.UIMenus;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.UI;

namespace VoxelGame.BaseGame.Blocks.Misc {
    /// <summary>
    /// The block entity class for furnaces.
    /// </summary>
    public class CrudeFurnaceBlockEntity : BlockEntityConstruct, IContainerBlockEntity, ITickingBlockEntity, IRenderingBlockEntity {
        /// <summary>
        /// Burning ticks needed to finish one recipe; also the divisor for both progress ratios.
        /// </summary>
        private const int TicksToCook = 600;
        
        /// <summary>
        /// Rises by one per burning tick toward TicksToCook. It falls by one every other tick while
        /// unfuelled and resets to 0 when no recipe can run.
        /// </summary>
        private int _currentlyCookingTicks;
        /// <summary>
        /// Ticks left from the last fuel item taken. It is refilled by that item's BurningTicks and
        /// lowered by one at the end of each Tick that passes the early return.
        /// </summary>
        private int _burningTicksRemaining;

        public string ContainerName { get; } = "Crude Furnace";

        public EntityInventory Inventory { get; } = new EntityInventory(3);
        
        public override Identifier Identifier { get; } = BaseContent.CrudeFurnaceBlockEntity;

        /// <inheritdoc />
        public CrudeFurnaceBlockEntity(Vector3i blockPosition, byte rotation, Vector3i[] fillerOffsets) : base(blockPosition, rotation, fillerOffsets) {
        }

        public void OpenUI(PlayerEntity player) {
            UIManager.ShowUIWindow(new CrudeFurnaceMenu(player, this));
        }

        public float GetCookProgress() {
            // Returns 0 at the start and 0.5 after 300 ticks; it nears 1 just before the output is
            // made and the counter resets.
            return _currentlyCookingTicks / (float) TicksToCook;
        }

        public float GetBurnProgress() {
            // Not clamped: 1200 remaining burn ticks gives 2.0.
            return _burningTicksRemaining / (float) TicksToCook;
        }

        public override void OnCreated() {
            base.OnCreated();
        }

        public override void OnDestroyed() {
            base.OnDestroyed();
            Inventory.DropContents(BlockPosition.ToVector3() + Vector3.One / 2.0f, Vector3.UnitY * 0.25f);
        }

        public void Render(double deltaTime, double globalTime) {
            EntityInventory.Slot cookingSlot = Inventory.GetSlot(0);
            EntityInventory.Slot burningSlot = Inventory.GetSlot(1);
            // When the input slot is empty, the output slot's item is drawn in the upper position
            // instead.
            if (cookingSlot.Item == null || cookingSlot.ItemCount == 0) {
                cookingSlot = Inventory.GetSlot(2);
            }
            
            float rotationY = 0f;
            switch (Rotation % 4) {
                case 0: rotationY = -90f; break;
                case 1: rotationY = 180f; break;
                case 2: rotationY = +90f; break;
                case 3: rotationY = 0f; break;
            }
            
            // Fuel sits 0.2 above the block base and the cooking item 0.65 above; both are shifted
            // 0.1 along local X before the furnace yaw is applied.
            if (burningSlot.Item != null && burningSlot.ItemCount > 0) {
                burningSlot.Item.WorldModel?.QueueRenderables(
                    Matrix4.CreateTranslation(burningSlot.Item.WorldOffset) *
                    Matrix4.CreateScale(burningSlot.Item.RenderScale) *
                    Matrix4.CreateTranslation(new Vector3(0.1f, 0f, 0f)) *
                    Matrix4.CreateRotationY(MathHelper.DegreesToRadians(rotationY)) * Matrix4.CreateTranslation(BlockPosition.ToVector3() + new Vector3(0.5f, 0.2f, 0.5f)), null);
            }
            
            if (cookingSlot.Item != null && cookingSlot.ItemCount > 0) {
                cookingSlot.Item.WorldModel?.QueueRenderables(
                    Matrix4.CreateTranslation(cookingSlot.Item.WorldOffset) *
                    Matrix4.CreateScale(cookingSlot.Item.RenderScale) *
                    Matrix4.CreateTranslation(new Vector3(0.1f, 0f, 0f)) *
                    Matrix4.CreateRotationY(MathHelper.DegreesToRadians(rotationY)) * Matrix4.CreateTranslation(BlockPosition.ToVector3() + new Vector3(0.5f, 0.65f, 0.5f)), null);
            }
        }

        public void Tick(ulong tick) {
            EntityInventory.Slot cookingSlot = Inventory.GetSlot(0);
            
            // An idle furnace returns at once: no fuel burning, no partial progress and nothing in
            // the input slot.
            if (_burningTicksRemaining <= 0 && _currentlyCookingTicks <= 0 && (cookingSlot.ItemCount == 0 || cookingSlot.Item == null)) {
                return;
            }

            CraftingRecipe? cookingRecipe = null;
            if (cookingSlot.ItemCount > 0 && cookingSlot.Item != null && CraftingHelper.GetRecipesForItem(cookingSlot.Item, BaseContent.CrudeFurnaceCraftingStation, out List<CraftingRecipe>? recipes)) {
                // Only recipes with exactly one requirement, whose count fits within the input
                // stack, qualify; the first qualifying recipe in the list is used.
                var satisfiable = recipes.Where(x => x.Requirements.Length == 1 && x.Requirements[0].Count <= cookingSlot.ItemCount).ToArray();
                if (satisfiable.Length > 0) {
                    cookingRecipe = satisfiable[0];
                }
            }

            EntityInventory.Slot outputSlot = Inventory.GetSlot(2);
            // Progress resets when there is no recipe, the output holds a different item, or the
            // output would pass the stack limit. For example, 63 stored plus 2 produced is 65,
            // over a limit of 64, so progress resets.
            if (cookingRecipe == null || (outputSlot.Item != null && outputSlot.Item != cookingRecipe.Value.Output.Item) || outputSlot.ItemCount + cookingRecipe.Value.Output.Count > cookingRecipe.Value.Output.Item.MaxStackSize) {
                _currentlyCookingTicks = 0;
            } else {
                EntityInventory.Slot burnSlot = Inventory.GetSlot(1);
                // Fuel is taken one item at a time, only when the burn counter has run out and a
                // recipe can proceed; an emptied fuel slot is cleared to null and 0.
                if (_burningTicksRemaining <= 0 && burnSlot.Item != null && burnSlot.ItemCount > 0 && burnSlot.Item.Burnable) {
                    _burningTicksRemaining += burnSlot.Item.BurningTicks;
                    burnSlot.ItemCount--;
                    if (burnSlot.ItemCount <= 0) {
                        burnSlot.Item = null;
                        burnSlot.ItemCount = 0;
                    }
                }

                if (_burningTicksRemaining > 0) {
                    _currentlyCookingTicks++;
                    // At 600 ticks one recipe completes: the output item is set and its count
                    // added, and the required count is taken from the input. An emptied input slot
                    // is then cleared.
                    if (_currentlyCookingTicks >= TicksToCook) {
                        _currentlyCookingTicks = 0;
                        
                        outputSlot.Item = cookingRecipe.Value.Output.Item;
                        outputSlot.ItemCount += cookingRecipe.Value.Output.Count;
                        cookingSlot.ItemCount -= cookingRecipe.Value.Requirements[0].Count;
                        if (cookingSlot.ItemCount <= 0) {
                            cookingSlot.Item = null;
                            cookingSlot.ItemCount = 0;
                        }
                    }
                } else if (_currentlyCookingTicks > 0 && tick % 2 == 0) {
                    // Without fuel, partial progress falls only on even ticks, so it drops at half
                    // the rate it rose.
                    _currentlyCookingTicks--;
                }
            }

            // Burn time drains on every tick past the early return, whether or not anything is
            // cooking.
            if (_burningTicksRemaining > 0) {
                _burningTicksRemaining--;
            }
        }

        public override void SaveBlockData(StateStorage blockStateBuilder) {
            base.SaveBlockData(blockStateBuilder);
            
            Inventory.Save(blockStateBuilder);
            // The counters are stored under these two keys after the inventory; LoadBlockData
            // reads the same keys back.
            blockStateBuilder.SetInt("CookingTicks", _currentlyCookingTicks);
            blockStateBuilder.SetInt("BurningTicks", _burningTicksRemaining);
        }

        public override void LoadBlockData(StateStorage blockStateLoader) {
            base.LoadBlockData(blockStateLoader);
            
            Inventory.Load(blockStateLoader);
            blockStateLoader.GetInt("CookingTicks", out _currentlyCookingTicks);
            blockStateLoader.GetInt("BurningTicks", out _burningTicksRemaining);
        }
    }
}
