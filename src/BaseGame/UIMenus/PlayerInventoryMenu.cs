/*
 * Builds a player inventory screen that Render rebuilds every frame: a slot grid anchored near the
 * bottom of the screen, with a crafting panel of recipe buttons stacked directly above it. Each
 * menu is built between UIManager StartMenu and EndMenu calls and then finalized, after which
 * hovered-slot highlighting, slot clicks and recipe tooltips are handled. Pressing E after the
 * first frame closes the menu. Closing throws any held item forward from the player and relocks
 * the cursor.
 */
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.UI;
using OpenTK.Mathematics;
using OpenTK.Windowing.GraphicsLibraryFramework;

namespace VoxelGame.BaseGame.UIMenus;

public class PlayerInventoryMenu(PlayerEntity player) : IUIMenu
{
    private PlayerEntity _player = player;

    public static void Create(PlayerEntity player)
    {
        UIManager.ShowUIWindow(new PlayerInventoryMenu(player));
    }

    public override void Close()
    {
        // Throw velocity is the forward vector scaled by 8 with its Z sign flipped, added to the
        // player's own velocity.
        Vector3 velocity = _player.ForwardVector() * 8;
        velocity.Z = -velocity.Z;
        UIManager.DropHeldItem(_player.Position, _player.Velocity + velocity);

        Input.ChangeCursorLock(true);
    }

    /// <summary>
    /// Stays false through the first Render call, so E can only close the menu from the second
    /// frame on.
    /// </summary>
    private bool _firstFramePassed = false;

    public override void Render(float timeDelta)
    {
        var menu = GeneratePlayerInventorySlotMenu(_player, out ImageElement inventoryBackground);

        // The crafting panel's bottom center sits at the inventory menu's position raised by its
        // scaled height, which places it directly above the slot grid.
        UIManager.StartMenu();
        // Center top
        UIManager.MenuPosition(menu.Position + new Vector2(0, menu.Size.Y * menu.Scale), CenterPoint.BottomCenter);
        UIManager.MenuScale();

        UIManager.AddUIElement(new ImageElement(new(0, 0.825f), new(9.1f, 2.75f), 0, new(0.2f, 0.2f, 0.2f, 0.7f), UISprites.Get(UISpriteID.Blank)));
        UIManager.AddUIElement(new OutlinedTextElement(new(0, 1.95f), 0, Color4.White, Color4.Black, 0.015f, Font.DefaultFont, "Crafting", 0.3f, TextElement.TextAlignment.Center));

        var availableRecipes = CraftingHelper.GetAvailableRecipes(BaseContent.SelfCraftingStation);

        List<(ButtonElement, CraftingRecipe)> recipes = [];
        for (int i = 0; i < availableRecipes.Length; i++)
        {
            Vector3 velocity = _player.ForwardVector() * 8;
            velocity.Z = -velocity.Z;

            // Buttons fill rows of 7 starting at x = -3, and each new row sits one unit lower than
            // y = 1.2. For example, recipe 9 lands at (-1, 0.2). Each button also gets the
            // inventory, a spawn point offset by half a unit on each axis from the player, and the
            // throw velocity.
            recipes.Add((availableRecipes[i].CreateCraftingButtonUI(_player.Inventory, new Vector2(-3 + i % 7, -i / 7 + 1.2f), _player.Position + Vector3.One / 2, _player.Velocity + velocity), availableRecipes[i]));
        }

        var recipeMenu = UIManager.EndMenu();

        // The inventory menu is finalized first, and both are finalized before the hover lookup
        // below.
        UIManager.FinalizeMenu(menu);
        UIManager.FinalizeMenu(recipeMenu);

        var hoverInfo = UIManager.GetHoveredSlot();
        var slot = hoverInfo.Slot;
        var slotElement = hoverInfo.UI;
        UIManager.GetHeldInfo();

        if (slot is not null && slotElement is not null)
        {
            // Draws a translucent grey overlay over the hovered slot beneath its info panel.
            UIManager.AddUIElement(new ImageElement(slotElement.Position, slotElement.Size, 0, new Color4(0.6f, 0.6f, 0.6f, 0.4f), UISprites.Get(UISpriteID.Blank)));
            slot.CreateHoverInfoPanel();
        }

        UIManager.HandleStandardSlotLogic([inventoryBackground], _player);

        foreach ((var recipe, var recipeInfo) in recipes)
        {
            if (recipe.IsCursorHovering())
            {
                recipeInfo.CreateHoverInfoPanel();
                // Only the first hovered recipe gets an info panel.
                break;
            }
        }

        if (_firstFramePassed && Input.KeyDown(Keys.E))
        {
            UIManager.CloseUIMenu();
        }
        _firstFramePassed = true;
    }

    /// <summary>
    /// Generates the necessary widgets and buttons for player slot interaction. <br/>
    /// The inventory background element is also returned.
    /// </summary>
    public static UIMenu GeneratePlayerInventorySlotMenu(PlayerEntity player, out ImageElement inventoryBackground)
    {
        UIManager.StartMenu();

        UIManager.MenuPosition(Vector2.UnitY * UIManager.ScreenSize.Y / 6 + Vector2.UnitX * UIManager.ScreenSize.X / 2, CenterPoint.BottomCenter);
        UIManager.MenuScale();

        var background = new ImageElement(new(4, 1.425f), new(9.1f, 4.3f), 0, new Color4(0.2f, 0.2f, 0.2f, 0.7f), UISprites.Get(UISpriteID.Blank));
        UIManager.AddUIElement(background);

        // Slots fill 4 rows of TotalSlots / 4 columns. With 36 slots, slot 10 is in row 1, column
        // 1. Row 0 is lowered by 0.15 to set it apart from the other rows.
        for (int i = 0; i < player.Inventory.TotalSlots; i++)
        {
            int row = i / (player.Inventory.TotalSlots / 4);
            int column = i % (player.Inventory.TotalSlots / 4);

            Vector2 slotPosition = new(column, row + (row == 0 ? -0.15f : 0));
            var slotBackground = new ImageElement(slotPosition, Vector2.One, 0, Color4.White, UISprites.Get(UISpriteID.SlotBackground));

            UIManager.AddUIElement(slotBackground);

            EntityInventory.Slot clickedSlot = player.Inventory.GetSlot(i);
            // Registers the slot as interactable using its background element, then draws the
            // slot's contents at the same position with scale 1.
            UIManager.AddInteractableSlot(clickedSlot, slotBackground);
            clickedSlot.GenerateUI(slotPosition, 1);
        }

        inventoryBackground = background;

        return UIManager.EndMenu();
    }
}
