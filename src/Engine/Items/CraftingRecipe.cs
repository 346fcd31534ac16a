/*
 * Describes a recipe as an output stack, the input stacks it consumes and the stations it can be
 * made at, and builds its crafting UI. CreateHoverInfoPanel lays out a tooltip menu near the
 * cursor with the output, ingredients, stations and burn time, placing each section below the last
 * using the measured description height. CreateCraftingButtonUI adds a slot button, disabled when
 * the inventory lacks inputs, that consumes one craft's inputs and gives the output when clicked.
 * Both need CraftingHelper to have registered every station the recipe lists.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.UI;

namespace VoxelGame.Engine.Items;

public readonly struct CraftingRecipe(CraftingItem output, CraftingItem[] requirements, Identifier[] craftingStations)
{
    /// <summary>
    /// The item(s) crafted as a result of this recipe.
    /// </summary>
    public CraftingItem Output { get; } = output;

    /// <summary>
    /// The item(s) and count of each that must be present in an inventory to craft the output.
    /// </summary>
    public CraftingItem[] Requirements { get; } = requirements;

    /// <summary>
    /// The identifier for every crafting station this recipe is craftable at.
    /// </summary>
    public Identifier[] CraftingStations { get; } = craftingStations;

    public void CreateHoverInfoPanel()
    {
        UIManager.StartMenu();

        // On the right half of the screen the panel hangs from its top-right corner 10 units left
        // of the cursor, otherwise from its top-left 20 units right, so it opens toward the screen
        // centre.
        bool onRight = Input.MousePosition().X > UIManager.ScreenSize.X / 2;
        UIManager.MenuPosition(Input.MousePosition() + new Vector2(onRight ? -10 : 20, -10), onRight ? CenterPoint.TopRight : CenterPoint.TopLeft);
        UIManager.MenuScale(100);

        string itemTitle = (Output.Count > 1 ? Output.Count + "x " : "") + Output.Item.Name;
        UIManager.AddUIElement(new OutlinedTextElement(Vector2.Zero, 0, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, itemTitle, 0.2f, TextElement.TextAlignment.TopLeft));

        OutlinedTextElement descriptionText = new(Vector2.UnitY * -0.3f, 0, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, Output.Item.Description, 0.2f, TextElement.TextAlignment.TopLeft);
        // Measured text height times the element's scale; every later row moves down by it so a
        // long description doesn't overlap the ingredient list.
        float descriptionHeight = descriptionText.CalculateUnscaledSize().Y * descriptionText.Size.Y;
        UIManager.AddUIElement(descriptionText);

        string ingredients = "Ingrediants: \n";
        for (int i = 0; i < Requirements.Length; i++)
        {
            string ingredient = $"   {Requirements[i].Count}x {Requirements[i].Item.Name}";
            // Each entry starts on a new line and all but the last end with another, putting a
            // blank line between entries beside icons placed 0.4 apart.
            ingredients += "\n" + ingredient + (i + 1 < Requirements.Length ? "\n" : "");

            // Rows step by 0.4 from 1.2 below the description, e.g. with zero description height
            // the first icon sits at y -1.2 and the second at -1.6.
            Vector2 ingredientPosition = new(0.2f, -0.2f * ((i * 2) + 1) - 1.0f - descriptionHeight);
            Vector2 ingredientSize = Vector2.One * 0.4f;

            UIManager.AddUIElement(new ImageElement(ingredientPosition, ingredientSize, 0, Color4.White, UISprites.Get(UISpriteID.SlotBackground)));
            UIManager.AddUIElement(new ImageElement(ingredientPosition, ingredientSize * 0.9f, 0, Color4.White, Requirements[i].Item.SlotRenderTexture));
        }

        UIManager.AddUIElement(new OutlinedTextElement(new Vector2(0, -0.5f - descriptionHeight), 0, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, ingredients, 0.2f, TextElement.TextAlignment.TopLeft));

        string craftableAt = "Craftable From: \n";
        // Resolves each listed identifier through CraftingHelper.GetCraftingStation, which throws
        // for one never registered.
        CraftingStation[] craftingStations = [.. CraftingStations.Select(CraftingHelper.GetCraftingStation)];
        for (int i = 0; i < craftingStations.Length; i++)
        {
            string craftingStation = $"   {craftingStations[i].DisplayName}";
            craftableAt += "\n" + craftingStation + (i + 1 < craftingStations.Length ? "\n" : "");

            // Station rows start 1.5 down and skip 0.4 per ingredient, e.g. two ingredients and
            // zero description height put the first station icon at -2.5.
            Vector2 stationPosition = new(0.2f, -0.2f * ((i * 2) + 1) - 1.5f - Requirements.Length * 0.4f - descriptionHeight);
            Vector2 stationSize = Vector2.One * 0.4f;

            UIManager.AddUIElement(new ImageElement(stationPosition, stationSize, 0, Color4.White, UISprites.Get(UISpriteID.SlotBackground)));
            UIManager.AddUIElement(new ImageElement(stationPosition, stationSize * 0.9f, 0, Color4.White, CraftingHelper.GetTextureForStationType(craftingStations[i].Identifier)));
        }

        UIManager.AddUIElement(new OutlinedTextElement(new Vector2(0, -1.0f - Requirements.Length * 0.4f - descriptionHeight), 0, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, craftableAt, 0.2f, TextElement.TextAlignment.TopLeft));

        if (Output.Item.Burnable)
        {
            // Skips every ingredient and station row at 0.4 each, e.g. two ingredients and one
            // station give 1.2 plus the description height, placing the fire icon at -2.8.
            float offset = descriptionHeight + (Requirements.Length * 2 * 0.2f) + (craftingStations.Length * 2 * 0.2f);

            UIManager.AddUIElement(new ImageElement(new Vector2(0.2f, -1.6f - offset), Vector2.One * 0.4f, 0, Color4.White, UISprites.Get(UISpriteID.Fire)));
            UIManager.AddUIElement(new OutlinedTextElement(new Vector2(0.6f, -1.7f - offset), 0, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, "Burns " + Output.Item.BurningTicks + " ticks", 0.2f, TextElement.TextAlignment.BottomLeft));
        }

        UIManager.MenuBackground(UISprites.Get(UISpriteID.Blank), new Color4(0.2f, 0.2f, 0.2f, 0.7f), 0.1f);
        UIManager.FinalizeMenu(UIManager.EndMenu());
    }

    public ButtonElement CreateCraftingButtonUI(EntityInventory inventory, Vector2 slotPosition, Vector3 itemDropPosition, Vector3 forwardFlingVelocity)
    {
        ButtonElement ui;

        if (CraftingHelper.HasItemsForRecipe(this, inventory, out int craftableCount))
        {
            ui = new ButtonElement("", 0.2f, Output.Item.SlotRenderTexture, slotPosition, Vector2.One * 0.9f);
        }
        else
        {
            ui = new ButtonElement("", 0.2f, Output.Item.SlotRenderTexture, slotPosition, Vector2.One * 0.9f);
            ui.SetDisabled(true);
        }

        ui.SetNormalColors(Color4.Black, Color4.White, new Color4(180, 180, 180, 255), Color4.Gray);

        // Lambdas inside a struct cannot capture this, so the handler closes over a copy of the
        // recipe.
        CraftingRecipe recipeCopy = this;
        ui.AddListener(() =>
        {
            // Consumes exactly one craft's inputs, then passes Output.Count items to
            // AddToInventoryDropIfFull along with the drop position and fling velocity.
            CraftingHelper.RemoveCraftRequirementsFromInventory(recipeCopy, inventory, 1);
            inventory.AddToInventoryDropIfFull(recipeCopy.Output.Item, recipeCopy.Output.Count, itemDropPosition, forwardFlingVelocity);
        });

        UIManager.AddUIElement(new ImageElement(slotPosition, Vector2.One, 0, Color4.White, UISprites.Get(UISpriteID.SlotBackground)));
        UIManager.AddUIElement(ui);

        if (craftableCount > 0)
        {
            // A recipe with no requirements reports int.MaxValue crafts, which exceeds the
            // int.MaxValue / 10 cutoff and shows as ∞.
            UIManager.AddUIElement(new OutlinedTextElement(slotPosition - (Vector2.One * 0.4f), 0, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, craftableCount > int.MaxValue / 10 ? "∞" : craftableCount.ToString(), 0.2f, TextElement.TextAlignment.BottomLeft));
        }

        if (Output.Count > 1)
        {
            UIManager.AddUIElement(new OutlinedTextElement(slotPosition + new Vector2(0.4f, 0.4f), 0, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, $"x{Output.Count}", 0.2f, TextElement.TextAlignment.TopRight));
        }

        return ui;
    }
}

/// <summary>
/// Count is a byte, so one stack in a recipe holds 0 to 255 items.
/// </summary>
public readonly struct CraftingItem(Item item, byte count)
{
    /// <summary>
    /// The item being crafted or required as a part of a recipe.
    /// </summary>
    public Item Item { get; } = item;

    /// <summary>
    /// The count of <see cref="Item"/> being crafted or required as a part of a recipe.
    /// </summary>
    public byte Count { get; } = count;
}
