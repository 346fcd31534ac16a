namespace VoxelGame.Engine.Items;

/// <summary>
/// Table that generates items using a random algorithm
/// </summary>
public class LootTable
{
    private readonly List<LootTableEntry> _lootEntries = new();
    private readonly Random _random = new();
    private float _totalWeight;
    private int _rolls = 1;

    /// <summary>
    /// Adds an entry to the loot table
    /// </summary>
    /// <param name="item">Identifier of the result loot</param>
    /// <param name="quantity">Quantity of the id to generated</param>
    /// <param name="weight">Weight of </param>
    /// <returns></returns>
    public LootTable AddEntry(Identifier item, byte quantity = 1, float weight = 1f)
    {
        // Every added entry also raises the running total weight used by the roll.
        _lootEntries.Add(new LootTableEntry
        {
            Item = item,
            Quantity = quantity,
            Weight = weight
        });
        
        _totalWeight += weight;

        // Keeps entries ordered by ascending weight. The comparer never returns 0, so equal
        // weights have no guaranteed order.
        _lootEntries.Sort((x, y) => x.Weight > y.Weight ? 1 : -1);

        return this;
    }

    public void SetRolls(int rolls) => _rolls = rolls;

    /// <summary>
    /// Returns false with empty arrays when the table has no entries or no roll produced loot. Each
    /// roll adds one item and its quantity at matching indices.
    /// </summary>
    public bool GetLoot(out Identifier[] items, out byte[] quantities)
    {
        items = [];
        quantities = [];
        
        if (_lootEntries.Count == 0)
            return false;

        List<Identifier> itemsList = new List<Identifier>();
        List<byte> quantitiesList = new();

        // A roll count of zero or less yields no loot and a false result.
        for (int j = 0; j < _rolls; j++)
        {
            // One entry is always chosen, whatever its weight.
            if (_lootEntries.Count == 1) // Single loot tables don't have to wait for the random calculation to settle
            {
                Identifier generatedItem = _lootEntries[0].Item;
                itemsList.Add(generatedItem);
                quantitiesList.Add(_lootEntries[0].Quantity);
            }
            else
            {
                // Picks a point in [0, total). With weights 1 and 3 (total 4), a roll of 0.5 lands
                // on the first entry and 2.5 on the second, a 25% and 75% split.
                float weight = (float)(_random.NextDouble() * _totalWeight);
                float totalWeightRoll = 0;

                for (int i = 0; i < _lootEntries.Count; i++)
                {
                    totalWeightRoll += _lootEntries[i].Weight;
                    // Using >= means a roll of exactly 0 still picks the first entry.
                    if (totalWeightRoll >= weight) // The roll is resolved to a specific loot entry
                    {
                        Identifier generatedItem = _lootEntries[i].Item;
                        itemsList.Add(generatedItem);
                        quantitiesList.Add(_lootEntries[i].Quantity);
                        break;
                    }
                }
            }
        }

        items = itemsList.ToArray();
        quantities = quantitiesList.ToArray();
        return items.Length != 0;
    }
}

public class LootTableEntry
{
    public Identifier Item;
    public byte Quantity;
    public float Weight; // Can be interpreted as chance between 0 and 1, or as a non-capped weight factor for the roll
}
