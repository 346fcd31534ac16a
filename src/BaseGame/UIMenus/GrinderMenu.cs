/*
 * Shows a grinder's input slot, grinding progress and result slot above the player's inventory,
 * with a red warning while the grinder reports that it is stalled. Each Render call rebuilds
 * everything from the entity's current state and then highlights the hovered slot. From the second
 * call on it also runs the shared slot logic and closes on E. Close throws any held item ahead of
 * the player and locks the cursor again.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine.UI;
using VoxelGame.BaseGame.Blocks.Mechanical;
using VoxelGame.Engine.Items;

namespace VoxelGame.BaseGame.UIMenus;

public class GrinderMenu : IUIMenu
{
    private readonly PlayerEntity _player;
    private readonly GrinderBlockEntity _entity;

    /// <summary>
    /// False during the first Render call, so slot handling and closing only start once the menu
    /// has rendered once.
    /// </summary>
    private bool _firstFramePassed;

    public GrinderMenu(PlayerEntity player, GrinderBlockEntity entity)
    {
        _player = player;
        _entity = entity;
    }

    public override void Close()
    {
        // Forward vector times 8 with Z flipped; forward (0, 0, -1) gives (0, 0, 8), added to the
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
        // Gap of a quarter of the inventory's scale above its top edge; Size.Y 4 at Scale 90
        // places the anchor 382.5 above Position.
        UIManager.MenuPosition(playerInventoryMenu.Position + new Vector2(0.0f, playerInventoryMenu.Size.Y * playerInventoryMenu.Scale + playerInventoryMenu.Scale * 0.25f), CenterPoint.BottomCenter);
        UIManager.MenuScale(90.0f);
        {
            // Name
            UIManager.AddUIElement(new OutlinedTextElement(new Vector2(0.0f, 2.5f), 0.0f, Color4.White, Color4.Black, 0.015f, Font.DefaultFont, _entity.ContainerName, 0.3f, TextElement.TextAlignment.Center));

            // Icon
            UIManager.AddUIElement(new ImageElement(new Vector2(-2.0f, 1.0f), new Vector2(2.0f, 2.0f), 0.0f, Color4.White, CraftingHelper.GetTextureForStationType(BaseContent.GrinderCraftingStation)));

            // Checked on every frame, so the text vanishes as soon as GetStalledStatus returns
            // false; it sits below the arrow at (1.25, 0.3).
            if (_entity.GetStalledStatus())
            {
                UIManager.AddUIElement(new OutlinedTextElement(new Vector2(1.25f, 0.3f), 0.0f, Color4.Red, Color4.Black, 0.015f, Font.DefaultFont, "Stalled!", 0.3f, TextElement.TextAlignment.Center));
            }

            // Top Slot
            Vector2 topSlotPos = new Vector2(0.0f, 1.125f);
            var slotTopElement = new ImageElement(topSlotPos, Vector2.One, 0.0f, Color4.White, UISprites.Get(UISpriteID.SlotBackground));
            UIManager.AddUIElement(slotTopElement);
            // Slot 0 is the input on the left; slot 1 is the result on the right.
            Engine.Entities.EntityInventory.Slot slotTop = _entity.Inventory.GetSlot(0);

            UIManager.AddInteractableSlot(slotTop, slotTopElement);
            slotTop.GenerateUI(topSlotPos, 1.0f);

            // Cooking Arrow
            UIManager.AddUIElement(new ImageElement(new Vector2(1.25f, 1.125f), Vector2.One * 1.0f, 0.0f, Color4.White, UISprites.Get(UISpriteID.CookingArrowBackground)));
            // GetGrindingProgress sets the X extent of the arrow fill, with Y fixed at 1.
            UIManager.AddUIElement(new SliderImageElement(new Vector2(1.25f, 1.125f), Vector2.One * 1.0f, 0.0f, Color4.White, UISprites.Get(UISpriteID.CookingArrow), new Vector2(_entity.GetGrindingProgress(), 1.0f)));

            // Result Slot
            Vector2 outPos = new Vector2(2.5f, 1.125f);
            var resultSlotElement = new ImageElement(outPos, Vector2.One, 0.0f, Color4.White, UISprites.Get(UISpriteID.SlotBackground));
            UIManager.AddUIElement(resultSlotElement);
            Engine.Entities.EntityInventory.Slot resultSlot = _entity.Inventory.GetSlot(1);

            UIManager.AddInteractableSlot(resultSlot, resultSlotElement);
            resultSlot.GenerateUI(outPos, 1.0f);

            UIManager.MenuBackground(UISprites.Get(UISpriteID.Blank), new Color4(0.2f, 0.2f, 0.2f, 0.7f), 0.5f);
        }
        UIMenu mainMenu = UIManager.EndMenu();
        UIManager.FinalizeMenu(playerInventoryMenu);
        UIManager.FinalizeMenu(mainMenu);

        (Engine.Entities.EntityInventory.Slot? hoveredSlot, UIElement? hoveredElement) = UIManager.GetHoveredSlot();
        UIManager.GetHeldInfo();

        // Both parts of the pair are needed, since the element supplies the highlight's position
        // and size.
        if (hoveredSlot != null && hoveredElement != null)
        {
            UIManager.AddUIElement(new ImageElement(hoveredElement.Position, hoveredElement.Size, 0.0f, new Color4(0.6f, 0.6f, 0.6f, 0.4f), UISprites.Get(UISpriteID.Blank)));
            hoveredSlot.CreateHoverInfoPanel();
        }

        // Runs after both menus are finalized and after the hover check, and only from the second
        // frame on.
        if (_firstFramePassed)
        {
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
