/*
 * Draws a nine-slot hotbar for the first nine slots of an inventory and tracks which slot is
 * selected. Unless hiddenMode is set, Render reads the scroll wheel and keys 1 to 9 to change
 * SelectedSlot; in hidden mode it only draws, at half opacity. GetActiveSlot returns the inventory
 * slot at SelectedSlot.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.UI;

namespace VoxelGame.BaseGame.UIMenus;

public class PlayerHotbarMenu
{
    private EntityInventory _inventory;
    /// <summary>
    /// Kept within 0 to 8 by Render, but as a public field other code can set it outside that range
    /// before GetActiveSlot reads it.
    /// </summary>
    public int SelectedSlot;

    public PlayerHotbarMenu(EntityInventory inventory)
    {
        _inventory = inventory;
    }

    public void Render(float timeDelta, bool hiddenMode = false)
    {
        float opacity = 1.0f;

        if (!hiddenMode)
        {
            // Slot changing
            if (Engine.Input.ScrollDelta() < 0.0f)
            {
                SelectedSlot++;
                if (SelectedSlot >= 9) SelectedSlot = 0;
            }
            else if (Engine.Input.ScrollDelta() > 0.0f)
            {
                SelectedSlot--;
                if (SelectedSlot < 0) SelectedSlot = 8;
            }

            for (int i = 0; i < 9; i++)
            {
                // Keys.D1 + i reaches D1 to D9 because those key codes are consecutive; the first
                // key found down wins and overrides the scroll result.
                if (Engine.Input.KeyDown(OpenTK.Windowing.GraphicsLibraryFramework.Keys.D1 + i))
                {
                    SelectedSlot = i;
                    break;
                }
            }
        }
        else
        {
            opacity = 0.5f;
        }

        int slotSize = 80;
        int slotSpacing = 10;
        int slotSizeWithSpacing = slotSize + slotSpacing;
        // 9 * 90 - 10 = 800, so slot i is centred at ScreenSize.X / 2 - 400 + 40 + 90 * i: i = 0
        // sits at -360 and i = 8 at +360.
        int menuSize = 9 * slotSizeWithSpacing - slotSpacing;

        for (int i = 0; i < 9; i++)
        {
            UIManager.AddUIElement(new ImageElement(new Vector2(UIManager.ScreenSize.X / 2 + i * slotSizeWithSpacing - menuSize / 2 + slotSize / 2, 100), Vector2.One * slotSizeWithSpacing, 0.0f, new Color4(1.0f, 1.0f, 1.0f, opacity), UISprites.Get(UISpriteID.SlotBackground)));
        }

        // Selected slot
        UIManager.AddUIElement(new ImageElement(new Vector2(UIManager.ScreenSize.X / 2 + SelectedSlot * slotSizeWithSpacing - menuSize / 2 + slotSize / 2, 100), Vector2.One * slotSizeWithSpacing, 0.0f, new Color4(1.0f, 1.0f, 1.0f, 1.0f * opacity), UISprites.Get(UISpriteID.SlotHighlight)));

        // Items
        for (int i = 0; i < 9; i++)
        {
            Engine.Entities.EntityInventory.Slot slot = _inventory.GetSlot(i);

            if (slot.Item != null)
            {
                var itemImage = new ImageElement(Vector2.Zero, Vector2.One, 0.0f, Color4.White, slot.Item.SlotRenderTexture);
                // Scaling the item's alpha makes hidden mode fade the items as well as the slot
                // frames.
                itemImage.Color.A *= opacity;
                // The item position is offset from the slot centre: i = 0 gives x = ScreenSize.X /
                // 2 - 320 and y = 100 - 45 + 5 = 60.
                Engine.Entities.EntityInventory.RenderSlot(new Vector2(UIManager.ScreenSize.X / 2 + i * slotSizeWithSpacing - menuSize / 2 + slotSize, 100 - slotSizeWithSpacing / 2 + slotSpacing / 2), new Vector2(slotSize, slotSize), itemImage, _inventory.GetSlot(i).ItemCount);
            }
        }
    }

    public Engine.Entities.EntityInventory.Slot GetActiveSlot()
    {
        return _inventory.GetSlot(SelectedSlot);
    }
}
