/*
 * Shows a crude furnace's three slots, its cooking progress and its heat above the player's
 * inventory. Each Render call rebuilds the layout from the furnace entity's current state: slot 0
 * on top, slot 1 below it and slot 2 as the result on the right. A progress arrow and a red bar
 * sit between the slots. After layout it highlights the hovered slot, and from the second call on
 * it runs the shared slot logic and the E close check. Close throws any held item ahead of the
 * player and locks the cursor again.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.BaseGame.Blocks.Misc;
using VoxelGame.Engine.UI;
using VoxelGame.Engine.Items;

namespace VoxelGame.BaseGame.UIMenus;

public class CrudeFurnaceMenu : IUIMenu
{
    private readonly PlayerEntity _player;
    private readonly CrudeFurnaceBlockEntity _entity;

    /// <summary>
    /// False during the first Render call, so input is not acted on until the menu has rendered
    /// once.
    /// </summary>
    private bool _firstFramePassed;

    public CrudeFurnaceMenu(PlayerEntity player, CrudeFurnaceBlockEntity entity)
    {
        _player = player;
        _entity = entity;
    }

    public override void Close()
    {
        // Forward vector times 8 with Z negated; forward (1, 0, 0) gives (8, 0, 0), added to the
        // player's velocity for the dropped item.
        Vector3 forwardVector = _player.ForwardVector() * 8.0f;
        forwardVector.Z = -forwardVector.Z;

        UIManager.DropHeldItem(_player.Position, _player.Velocity + forwardVector);
        Engine.Input.ChangeCursorLock(true);
    }

    public override void Render(float timeDelta)
    {
        // Player Inventory
        var playerInventoryMenu = PlayerInventoryMenu.GeneratePlayerInventorySlotMenu(_player, out var dragGlobalPosImage);

        UIManager.StartMenu();
        // Leaves a gap of a quarter of the inventory's scale above its top edge; with Size.Y 4 and
        // Scale 90 the anchor sits 360 + 22.5 = 382.5 above Position.
        UIManager.MenuPosition(playerInventoryMenu.Position + new Vector2(0.0f, playerInventoryMenu.Size.Y * playerInventoryMenu.Scale + playerInventoryMenu.Scale * 0.25f), CenterPoint.BottomCenter);
        UIManager.MenuScale(90.0f);
        {
            // Name
            UIManager.AddUIElement(new OutlinedTextElement(new Vector2(0.0f, 2.5f), 0.0f, Color4.White, Color4.Black, 0.015f, Font.DefaultFont, _entity.ContainerName, 0.3f, TextElement.TextAlignment.Center));

            // Icon
            UIManager.AddUIElement(new ImageElement(new Vector2(-2.0f, 1.0f), new Vector2(2.0f, 2.0f), 0.0f, Color4.White, CraftingHelper.GetTextureForStationType(BaseContent.CrudeFurnaceCraftingStation)));

            // Top Slot
            Vector2 topSlotPos = new Vector2(0.0f, 1.75f);
            var slotTopElement = new ImageElement(topSlotPos, Vector2.One, 0.0f, Color4.White, UISprites.Get(UISpriteID.SlotBackground));
            UIManager.AddUIElement(slotTopElement);
            // Slot indices are fixed: 0 is drawn on top, 1 below it and 2 as the result.
            Engine.Entities.EntityInventory.Slot slotTop = _entity.Inventory.GetSlot(0);

            UIManager.AddInteractableSlot(slotTop, slotTopElement);
            slotTop.GenerateUI(topSlotPos, 1.0f);

            Vector2 bottomSlotPos = new Vector2(0.0f, 0.5f);
            var slotBottomElement = new ImageElement(bottomSlotPos, Vector2.One, 0.0f, Color4.White, UISprites.Get(UISpriteID.SlotBackground));
            UIManager.AddUIElement(slotBottomElement);
            Engine.Entities.EntityInventory.Slot slotBottom = _entity.Inventory.GetSlot(1);
            // The fire sprite is added only while slot 1 holds no items, so it disappears on the
            // first frame after something is placed there.
            if (slotBottom.ItemCount == 0)
            {
                // Fire banner
                UIManager.AddUIElement(new ImageElement(bottomSlotPos, Vector2.One, 0.0f, Color4.White, UISprites.Get(UISpriteID.FireBW)));
            }
            UIManager.AddInteractableSlot(slotBottom, slotBottomElement);
            slotBottom.GenerateUI(bottomSlotPos, 1.0f);

            // Cooking Arrow
            UIManager.AddUIElement(new ImageElement(new Vector2(1.25f, 1.125f), Vector2.One * 1.0f, 0.0f, Color4.White, UISprites.Get(UISpriteID.CookingArrowBackground)));
            // The cook progress goes into the X component of the slider value with Y at 1, so only
            // the arrow's horizontal fill follows it.
            UIManager.AddUIElement(new SliderImageElement(new Vector2(1.25f, 1.125f), Vector2.One * 1.0f, 0.0f, Color4.White, UISprites.Get(UISpriteID.CookingArrow), new Vector2(_entity.GetCookProgress(), 1.0f)));

            // Heat Bar
            UIManager.AddUIElement(new ImageElement(new Vector2(0.0f, 1.125f), new Vector2(0.75f, 0.2f), 0.0f, Color4.Gray, UISprites.Get(UISpriteID.Blank)));
            // Here the burn progress goes into Y with X at 1, so the red bar over the grey track
            // follows it vertically; the red bar is 0.8 wide against the track's 0.75.
            UIManager.AddUIElement(new SliderImageElement(new Vector2(0.0f, 1.125f), new Vector2(0.8f, 0.2f), 0.0f, Color4.Red, UISprites.Get(UISpriteID.Blank), new Vector2(1.0f, _entity.GetBurnProgress())));

            // Result Slot
            Vector2 outPos = new Vector2(2.5f, 1.125f);
            var resultSlotElement = new ImageElement(outPos, Vector2.One, 0.0f, Color4.White, UISprites.Get(UISpriteID.SlotBackground));
            UIManager.AddUIElement(resultSlotElement);
            Engine.Entities.EntityInventory.Slot resultSlot = _entity.Inventory.GetSlot(2);

            UIManager.AddInteractableSlot(resultSlot, resultSlotElement);
            resultSlot.GenerateUI(outPos, 1.0f);

            // Set after every element has been added, with the same translucent grey used for the
            // other menus' panels.
            UIManager.MenuBackground(UISprites.Get(UISpriteID.Blank), new Color4(0.2f, 0.2f, 0.2f, 0.7f), 0.5f);
        }
        UIMenu mainMenu = UIManager.EndMenu();
        UIManager.FinalizeMenu(playerInventoryMenu);
        UIManager.FinalizeMenu(mainMenu);

        (Engine.Entities.EntityInventory.Slot? hoveredSlot, UIElement? hoveredElement) = UIManager.GetHoveredSlot();
        UIManager.GetHeldInfo();

        if (hoveredSlot != null && hoveredElement != null)
        {
            // A translucent grey quad over the hovered slot's element acts as the highlight; the
            // slot then adds its own info panel.
            UIManager.AddUIElement(new ImageElement(hoveredElement.Position, hoveredElement.Size, 0.0f, new Color4(0.6f, 0.6f, 0.6f, 0.4f), UISprites.Get(UISpriteID.Blank)));
            hoveredSlot.CreateHoverInfoPanel();
        }

        if (_firstFramePassed)
        {
            // Receives the drag image from the player inventory menu, wrapped in a one-element
            // collection.
            UIManager.HandleStandardSlotLogic([ dragGlobalPosImage ], _player);
        }

        // Closing
        if (_firstFramePassed && Engine.Input.KeyDown(OpenTK.Windowing.GraphicsLibraryFramework.Keys.E))
        {
            UIManager.CloseUIMenu();
        }

        _firstFramePassed = true;
    }
}
