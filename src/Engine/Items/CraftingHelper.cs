/*
 * Keeps a static registry of crafting recipes and stations that Initialize fills and every other
 * method reads. Initialize indexes each required item to the recipes using it, which
 * GetRecipesForItem filters by station, and keys stations by identifier for name and icon lookups.
 * HasItemsForRecipe totals an inventory per item type to find how many crafts fit, and
 * RemoveCraftRequirementsFromInventory then takes the inputs out slot by slot.
 */
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.UI;

namespace VoxelGame.Engine.Items;

public static class CraftingHelper
{
    private static readonly List<CraftingRecipe> _craftingRecipes = [];
    /// <summary>
    /// Maps each required item to the recipes needing it; a recipe listing the same item in two
    /// requirements is stored twice under that item.
    /// </summary>
    private static readonly Dictionary<Item, List<CraftingRecipe>> _craftingRecipesForItem = [];
    private static readonly Dictionary<Identifier, CraftingStation> _craftingStations = [];

    /// <summary>
    /// Appends to the existing registries rather than replacing them, so a second call adds every
    /// recipe again, and a station identifier already present makes Dictionary.Add throw.
    /// </summary>
    public static void Initialize(List<CraftingRecipe> foundCraftingRecipes, List<CraftingStation> stations)
    {
        foreach (CraftingRecipe recipe in foundCraftingRecipes)
        {
            _craftingRecipes.Add(recipe);
            foreach (CraftingItem craftingItem in recipe.Requirements)
            {
                if (_craftingRecipesForItem.TryGetValue(craftingItem.Item, out List<CraftingRecipe>? recipes))
                {
                    recipes.Add(recipe);
                }
                else
                {
                    _craftingRecipesForItem.Add(craftingItem.Item, [recipe]);
                }
            }
        }

        foreach (CraftingStation station in stations)
        {
            _craftingStations.Add(station.Identifier, station);
        }
    }

    /// <summary>
    /// Tries to get the recipes for a given item that can be made at a specified station.
    /// </summary>
    /// <param name="item">The item among recipes' requirements to search for. Every recipe that requires the item is returned.</param>
    /// <param name="station">The crafting station type the player must use in order to craft the recipes. Every recipe returned can
    /// be crafted at this station.</param>
    /// <param name="recipes">The recipes found.</param>
    /// <returns>True if at least one recipe was found, false otherwise.</returns>
    public static bool GetRecipesForItem(Item item, Identifier station, out List<CraftingRecipe> recipes)
    {
        // Set to a fresh list first, so callers get an empty list rather than null on a false
        // result.
        recipes = [];
        if (!_craftingRecipesForItem.TryGetValue(item, out List<CraftingRecipe>? foundRecipes) || foundRecipes.Count == 0) { return false; }

        foreach (CraftingRecipe recipe in foundRecipes)
        {
            if (recipe.CraftingStations.Contains(station))
            {
                recipes.Add(recipe);
            }
        }

        return recipes.Count != 0;
    }

    public static Texture GetTextureForStationType(Identifier craftingStation)
    {
        if (_craftingStations.TryGetValue(craftingStation, out CraftingStation? station))
        {
            return station.Icon;
        }

        return UISprites.Get(UISpriteID.MissingTexture);
    }

    public static CraftingRecipe[] GetAvailableRecipes(Identifier craftingStation) => [.. _craftingRecipes.Where(x => x.CraftingStations.Contains(craftingStation))];
    /// <summary>
    /// Yields one station per recipe that produces the item, so a station can appear more than
    /// once; an unregistered identifier throws KeyNotFoundException.
    /// </summary>
    public static CraftingStation[] GetCraftingStations(Item item) => [.. _craftingRecipes.Where(x => x.Output.Item == item).SelectMany(x => x.CraftingStations).Select(x => _craftingStations[x])];
    public static CraftingStation GetCraftingStation(Identifier identifer) => _craftingStations[identifer];

    public static bool HasItemsForRecipe(CraftingRecipe recipe, EntityInventory inventory, out int craftableCount)
    {
        // Totals each item type across all slots first, since one requirement may be spread over
        // several partial stacks.
        Dictionary<Item, int> inventoryCounts = [];

        for (int slot = 0; slot < inventory.TotalSlots; slot++)
        {
            EntityInventory.Slot slotObj = inventory.GetSlot(slot);
            if (slotObj.Item == null || slotObj.ItemCount == 0) { continue; }

            if (!inventoryCounts.TryGetValue(slotObj.Item, out int value))
            {
                inventoryCounts.Add(slotObj.Item, slotObj.ItemCount);
            }
            else
            {
                inventoryCounts[slotObj.Item] = value + slotObj.ItemCount;
            }
        }

        // Starts at int.MaxValue so each requirement can only lower it; a recipe with no
        // requirements keeps that value and returns true.
        craftableCount = int.MaxValue;

        for (int i = 0; i < recipe.Requirements.Length; i++)
        {
            if (!inventoryCounts.TryGetValue(recipe.Requirements[i].Item, out int value) || value < recipe.Requirements[i].Count)
            {
                craftableCount = 0;
                return false;
            }

            // Each requirement allows value / Count crafts and the smallest wins, e.g. 9 wood at 2
            // each allows 4 and 10 stone at 3 each allows 3, so craftableCount is 3.
            craftableCount = Math.Min(craftableCount, value / recipe.Requirements[i].Count);
        }

        return true;
    }

    public static void RemoveCraftRequirementsFromInventory(CraftingRecipe recipe, EntityInventory inventory, int craftCount)
    {
        // Totals per item are Count times craftCount; an item listed twice in Requirements makes
        // Add throw, and the method expects HasItemsForRecipe to have confirmed the items, leaving
        // unremoved whatever the inventory lacks.
        Dictionary<Item, int> requirementCounts = [];

        for (int i = 0; i < recipe.Requirements.Length; i++)
        {
            requirementCounts.Add(recipe.Requirements[i].Item, recipe.Requirements[i].Count * craftCount);
        }

        for (int slot = 0; slot < inventory.TotalSlots; slot++)
        {
            EntityInventory.Slot slotObj = inventory.GetSlot(slot);
            if (slotObj.Item == null || slotObj.ItemCount == 0 || !requirementCounts.ContainsKey(slotObj.Item)) { continue; }

            // Slots drain in index order, e.g. needing 5 with slots of 3 and 4 takes all 3 from
            // the first and 2 from the second, leaving it at 2; a met requirement leaves the map
            // so later slots of that item are skipped.
            int toRemove = Math.Min(slotObj.ItemCount, requirementCounts[slotObj.Item]);
            if (requirementCounts[slotObj.Item] - toRemove <= 0)
            {
                requirementCounts.Remove(slotObj.Item);
            }
            else
            {
                requirementCounts[slotObj.Item] -= toRemove;
            }

            slotObj.ItemCount -= toRemove;
            if (slotObj.ItemCount == 0)
            {
                slotObj.Item = null;
            }
        }
    }
}
