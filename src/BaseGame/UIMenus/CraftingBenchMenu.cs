/*
 * Shows the recipes of one crafting station type as a grid of buttons above the player's
 * inventory. Create is the only way to build it, and it hands the new instance to
 * UIManager.ShowUIWindow. Each Render call rebuilds the layout: the player inventory menu, a panel
 * with the station's name and icon, and one button per recipe from CraftingHelper. It then handles
 * slot hover, runs shared slot logic from the second frame on, shows one recipe's hover panel and
 * closes on E. Close throws any held item ahead of the player and locks the cursor again.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine.UI;
using VoxelGame.Engine;
using VoxelGame.Engine.Items;

namespace VoxelGame.BaseGame.UIMenus;

public class CraftingBenchMenu : IUIMenu
{
    private PlayerEntity _player;
    /// <summary>
    /// Identifier of the opened station, looked up on every frame for its display name, icon and
    /// recipe list.
    /// </summary>
    private Identifier _stationType;
    private UISpriteID _benchSprite;

    /// <summary>
    /// Stays false through the first Render call, which therefore only builds and draws the layout.
    /// </summary>
    private bool _firstFramePassed;

    public static void Create(PlayerEntity player, Identifier openedType, UISpriteID benchSprite)
    {
        UIManager.ShowUIWindow(new CraftingBenchMenu(player, openedType, benchSprite));
    }

    private CraftingBenchMenu(PlayerEntity player, Identifier openedType, UISpriteID stationTexture)
    {
        _player = player;
        _stationType = openedType;
        _benchSprite = stationTexture;
    }

    public override void Close()
    {
        // Same throw the recipe buttons get: forward vector times 8 with Z flipped, on top of the
        // player's velocity.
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
        UIManager.MenuPosition(playerInventoryMenu.Position + new Vector2(0.0f, playerInventoryMenu.Size.Y * playerInventoryMenu.Scale), CenterPoint.BottomCenter);
        UIManager.MenuScale(90.0f);
        // Filled inside the menu block so that the hover pass after EndMenu can test each button
        // and show the matching recipe.
        List<(ButtonElement, CraftingRecipe)> recipeUIElements;
        {
            // Top Side
            UIManager.AddUIElement(new ImageElement(new Vector2(0.0f, 0.825f), new Vector2(9.1f, 2.75f), 0.0f, new Color4(0.2f, 0.2f, 0.2f, 0.7f), UISprites.Get(UISpriteID.Blank)));

            // Name
            CraftingStation station = CraftingHelper.GetCraftingStation(_stationType);
            UIManager.AddUIElement(new OutlinedTextElement(new Vector2(0.0f, 1.95f), 0.0f, Color4.White, Color4.Black, 0.015f, Font.DefaultFont, station.DisplayName, 0.3f, TextElement.TextAlignment.Center));

            // Icon
            UIManager.AddUIElement(new ImageElement(new Vector2(-3.0f, 0.6f), new Vector2(2.0f, 2.0f), 0.0f, Color4.White, station.Icon));
            
            // Crafting
            var availableRecipes = CraftingHelper.GetAvailableRecipes(_stationType);
            recipeUIElements = new List<(ButtonElement, CraftingRecipe)>();
            for (int i = 0; i < availableRecipes.Length; i++)
            {
                // Recomputed for each recipe and handed to its button along with a spawn point
                // half a unit up each axis from the player's position.
                var forwardVector = _player.ForwardVector() * 8.0f;
                forwardVector.Z = -forwardVector.Z;
                // Recipes fill rows of five: x = -1 + i % 5 and y = 1.2 - i / 5, so i = 7 lands at
                // (1, 0.2).
                recipeUIElements.Add((availableRecipes[i].CreateCraftingButtonUI(_player.Inventory, new Vector2(-1 + (i % 5), -(i / 5) + 1.2f), _player.Position + Vector3.One / 2.0f, _player.Velocity + forwardVector), availableRecipes[i]));
            }
        }
        UIMenu mainMenu = UIManager.EndMenu();
        UIManager.FinalizeMenu(playerInventoryMenu);
        UIManager.FinalizeMenu(mainMenu);

        (Engine.Entities.EntityInventory.Slot? hoveredSlot, UIElement? hoveredElement) = UIManager.GetHoveredSlot();
        UIManager.GetHeldInfo();

        if (hoveredSlot != null && hoveredElement != null)
        {
            UIManager.AddUIElement(new ImageElement(hoveredElement.Position, hoveredElement.Size, 0.0f, new Color4(0.6f, 0.6f, 0.6f, 0.4f), UISprites.Get(UISpriteID.Blank)));
            hoveredSlot.CreateHoverInfoPanel();
        }

        // Slot logic (has to be after UI placement, which happens in EndMenu)
        if (_firstFramePassed)
        {
            UIManager.HandleStandardSlotLogic([ dragGlobalPosImage ], _player);
        }

        // Hover infos for buttons
        foreach ((ButtonElement buttonElement, CraftingRecipe recipe) in recipeUIElements)
        {
            // Stops at the first hovered button, so at most one recipe panel is created per frame.
            if (buttonElement.IsCursorHovering())
            {
                recipe.CreateHoverInfoPanel();
                break;
            }
        }

        // Closing
        if (_firstFramePassed && Engine.Input.KeyDown(OpenTK.Windowing.GraphicsLibraryFramework.Keys.E))
        {
            UIManager.CloseUIMenu();
        }

        _firstFramePassed = true;
    }
}
