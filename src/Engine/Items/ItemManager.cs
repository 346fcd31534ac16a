/*
 * Stores every registered item by identifier for lookup, for example when inventories load. An
 * unknown identifier yields null.
 */
namespace VoxelGame.Engine.Items;

public static class ItemManager
{
    private static readonly Dictionary<Identifier, Item> _items = new();

    public static Item? GetItemByIdentifier(Identifier item)
    {
        if (_items.TryGetValue(item, out Item? i))
            return i;

        return null;
    }


    public static void Initialize(List<Item> items)
    {
        AddAllItems(items);
    }

    private static void AddAllItems(List<Item> items)
    {
        foreach (Item item in items)
        {
            AddItem(item);
        }
    }

    private static void AddItem(Item item)
    {
        // Dictionary.Add throws when two items share an identifier.
        _items.Add(item.Identifier, item);
    }
}
