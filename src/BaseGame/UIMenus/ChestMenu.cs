/*
 * Shows a chest's slots as a grid above the player's inventory and lets the player move items
 * between the two. Each Render call builds the player inventory menu first and then builds the
 * chest panel against its position. It registers every chest slot as interactable, draws hover
 * feedback and, from the second call on, runs the shared slot handling and closes on E. Close
 * notifies the chest entity, throws any held item ahead of the player and locks the cursor again.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.BaseGame.Blocks.Misc;
using VoxelGame.Engine.UI;

namespace VoxelGame.BaseGame.UIMenus;

public class ChestMenu : IUIMenu
{
    private readonly PlayerEntity _playerEntity;
    private readonly ChestBlockEntity _chestEntity;

    /// <summary>
    /// Stays false until the end of the first Render call, so slot handling and the E close check
    /// wait until the menu has rendered once.
    /// </summary>
    private bool _firstFramePassed;

    public ChestMenu(PlayerEntity player, ChestBlockEntity chestEntity)
    {
        _playerEntity = player;
        _chestEntity = chestEntity;
    }

    public override void Close()
    {
        _chestEntity.OnUIClosed();

        // Throw direction for the held item is the forward vector times 8 with Z negated, added to
        // the player's velocity; forward (0, 0, 1) gives (0, 0, -8).
        Vector3 forwardVector = _playerEntity.ForwardVector() * 8.0f;
        forwardVector.Z = -forwardVector.Z;

        UIManager.DropHeldItem(_playerEntity.Position, _playerEntity.Velocity + forwardVector);
        Engine.Input.ChangeCursorLock(true);
    }

    public override void Render(float timeDelta)
    {
        // Player Inventory
        var playerInventoryMenu = PlayerInventoryMenu.GeneratePlayerInventorySlotMenu(_playerEntity, out var dragGlobalPosImage);

        UIManager.StartMenu();
        // Anchors the chest panel's bottom centre at the inventory menu's top edge, which is
        // Position plus the scaled height; Size.Y 4 at Scale 90 lifts it by 360.
        UIManager.MenuPosition(playerInventoryMenu.Position + new Vector2(0.0f, playerInventoryMenu.Size.Y * playerInventoryMenu.Scale), CenterPoint.BottomCenter);
        UIManager.MenuScale(90.0f);
        {
            // Background
            UIManager.AddUIElement(new ImageElement(new Vector2(0.0f, 0.2f), new Vector2(9.1f, 3.5f), 0.0f, new Color4(0.2f, 0.2f, 0.2f, 0.7f), UISprites.Get(UISpriteID.Blank)));

            // Name
            UIManager.AddUIElement(new OutlinedTextElement(new Vector2(-4.0f, 1.55f), 0.0f, Color4.White, Color4.Black, 0.015f, Font.DefaultFont, _chestEntity.ContainerName, 0.3f));

            for (int i = 0; i < _chestEntity.Inventory.TotalSlots; i++)
            {
                // Slots fill three rows of TotalSlots / 3 columns; with 27 slots, i = 10 gives row
                // 1, column 1, placed at (-3, 0) after the -4 and -1 offsets.
                int y = i / (_chestEntity.Inventory.TotalSlots / 3);
                int x = i % (_chestEntity.Inventory.TotalSlots / 3);
                Vector2 pos = new Vector2(x - 4, y - 1);
                var slotElement = new ImageElement(pos, Vector2.One, 0.0f, Color4.White, UISprites.Get(UISpriteID.SlotBackground));
                UIManager.AddUIElement(slotElement);
                Engine.Entities.EntityInventory.Slot slot = _chestEntity.Inventory.GetSlot(i);

                // Pairs the slot with its background image; GetHoveredSlot later returns such a
                // pair, and the element's position and size bound the hover highlight.
                UIManager.AddInteractableSlot(slot, slotElement);
                slot.GenerateUI(pos, 1.0f);
            }
        }
        UIManager.FinalizeMenu(playerInventoryMenu);
        UIMenu mainMenu = UIManager.EndMenu();
        UIManager.FinalizeMenu(mainMenu);

        // Stuff
        (Engine.Entities.EntityInventory.Slot? hoveredSlot, UIElement? hoveredElement) = UIManager.GetHoveredSlot();
        UIManager.GetHeldInfo();

        if (hoveredSlot != null && hoveredElement != null)
        {
            UIManager.AddUIElement(new ImageElement(hoveredElement.Position, hoveredElement.Size, 0.0f, new Color4(0.6f, 0.6f, 0.6f, 0.4f), UISprites.Get(UISpriteID.Blank)));
            hoveredSlot.CreateHoverInfoPanel();
        }

        if (_firstFramePassed)
        {
            UIManager.HandleStandardSlotLogic([ dragGlobalPosImage ], _playerEntity);
        }

        // Closing
        if (_firstFramePassed && Engine.Input.KeyDown(OpenTK.Windowing.GraphicsLibraryFramework.Keys.E))
        {
            UIManager.CloseUIMenu();
        }

        _firstFramePassed = true;
    }
}
