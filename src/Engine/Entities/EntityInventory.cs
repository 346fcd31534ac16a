/*
 * Holds a fixed number of item slots for an entity and moves items into and out of them. Adding
 * fills matching stacks first, then empty slots, and returns what did not fit; the drop variant
 * turns that remainder into a DroppedItem in the world. Save writes only the non-empty slots with
 * their original indexes, and Load puts them back by index. Slot also draws its stack and a hover
 * panel through UIManager, and each call adds new elements there.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.UI;

namespace VoxelGame.Engine.Entities;

public class EntityInventory
{
    /// <summary>
    /// A slot is empty when Item is null. ItemCount is not tied to Item, so code that empties a
    /// slot sets both.
    /// </summary>
    public class Slot(int itemCount, Item item, bool takeOnly = false)
    {
        public int ItemCount = itemCount;
        public Item? Item = item;
        public bool TakeOnly { get; private set; } = takeOnly;

        #region Rendering Helper Methods
        
        /// <summary>
        /// Generates a UI of this item stack with the position at the center of the slot
        /// </summary>
        /// <param name="position"></param>
        public void GenerateUI(Vector2 position, float slotScale = 1f)
        {
            // An empty slot draws nothing, not even a count of zero.
            if (Item == null)
                return;
            
            // Render the item temporarily inside a basic 2d gui
            UIManager.AddUIElement(new ImageElement(position, Vector2.One * 0.9f * slotScale, 0, Color4.White, Item.SlotRenderTexture!));
            // These four white copies sit 0.0125 from the black text's anchor (0.425, -0.425)
            // along each diagonal. With slotScale 1 the corners are 0.4125 and 0.4375. The black
            // copy added last sits on top, which gives an outlined count in the bottom right of
            // the slot.
            UIManager.AddUIElement(new TextElement(position + new Vector2(0.4125f, -0.4125f) * slotScale, 0f, Color4.White, Font.DefaultFont, $"{ItemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));
            UIManager.AddUIElement(new TextElement(position + new Vector2(0.4375f, -0.4375f) * slotScale, 0f, Color4.White, Font.DefaultFont, $"{ItemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));
            UIManager.AddUIElement(new TextElement(position + new Vector2(0.4125f, -0.4375f) * slotScale, 0f, Color4.White, Font.DefaultFont, $"{ItemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));
            UIManager.AddUIElement(new TextElement(position + new Vector2(0.4375f, -0.4125f) * slotScale, 0f, Color4.White, Font.DefaultFont, $"{ItemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));

            UIManager.AddUIElement(new TextElement(position + new Vector2(0.425f, -0.425f) * slotScale, 0f, Color4.Black, Font.DefaultFont, $"{ItemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));
        }

        /// <summary>
        /// Same drawing as the instance method, for an item and count that are not held in a Slot.
        /// </summary>
        public static void GenerateUI(Item? item, int itemCount, Vector2 position, float slotScale = 1f)
        {
            if (item == null)
                return;
            
            // Render the item temporarily inside a basic 2d gui
            UIManager.AddUIElement(new ImageElement(position, Vector2.One * 0.9f * slotScale, 0, Color4.White, item.SlotRenderTexture!));
            UIManager.AddUIElement(new TextElement(position + new Vector2(0.4125f, -0.4125f) * slotScale, 0f, Color4.White, Font.DefaultFont, $"{itemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));
            UIManager.AddUIElement(new TextElement(position + new Vector2(0.4375f, -0.4375f) * slotScale, 0f, Color4.White, Font.DefaultFont, $"{itemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));
            UIManager.AddUIElement(new TextElement(position + new Vector2(0.4125f, -0.4375f) * slotScale, 0f, Color4.White, Font.DefaultFont, $"{itemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));
            UIManager.AddUIElement(new TextElement(position + new Vector2(0.4375f, -0.4125f) * slotScale, 0f, Color4.White, Font.DefaultFont, $"{itemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));

            UIManager.AddUIElement(new TextElement(position + new Vector2(0.425f, -0.425f) * slotScale, 0f, Color4.Black, Font.DefaultFont, $"{itemCount}", 0.23f * slotScale, TextElement.TextAlignment.BottomRight));
        }

        public void CreateHoverInfoPanel()
        {
            if (Item == null)
                return;
            
            // Render info panel
            UIManager.StartMenu();
            // When the cursor is in the right half of the screen, the panel is anchored by its top
            // right corner 10 units left of the cursor. Otherwise it is anchored by its top left
            // corner 20 units right, so it opens toward the screen centre.
            bool rightSide = Input.MousePosition().X > UIManager.ScreenSize.X / 2;
            UIManager.MenuPosition(Input.MousePosition() + new Vector2(rightSide ? -10 : 20, -10), rightSide ? CenterPoint.TopRight : CenterPoint.TopLeft);
            UIManager.MenuScale(100);

            UIManager.AddUIElement(new OutlinedTextElement(Vector2.Zero, 0f, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, Item.Name, 0.2f, TextElement.TextAlignment.TopLeft));
            OutlinedTextElement descriptionText = new(Vector2.UnitY * -0.3f, 0f, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, Item.Description, 0.2f, TextElement.TextAlignment.TopLeft);
            UIManager.AddUIElement(descriptionText);
            
            // Height of the wrapped description in menu units. Every element below the description
            // is moved down by it.
            float addedSize = (descriptionText.Size * descriptionText.CalculateUnscaledSize()).Y;
            
            string craftStationsString = "Craftable By: \n";
            CraftingStation[] stations = CraftingHelper.GetCraftingStations(Item);
            for (int i = 0; i < stations.Length; i++)
            {
                string stationLine = "   " + stations[i].DisplayName;
                
                // Each station adds a blank line and then its name, with a newline between
                // stations, so each entry takes two text lines of 0.2. That matches the 0.4 step
                // of the icons below.
                craftStationsString += "\n" + stationLine + (i + 1 < stations.Length ? "\n" : "");

                // The icon for station i sits at y = -1 - 0.4i - addedSize. For example, with
                // addedSize 0.3 the first two icons sit at -1.3 and -1.7.
                Vector2 spritePosition = new Vector2(0.2f, -0.2f * (i * 2) - 1 - addedSize);
                Vector2 spriteSize = Vector2.One * 0.4f;
                UIManager.AddUIElement(new ImageElement(spritePosition, spriteSize, 0, Color4.White, UISprites.Get(UISpriteID.SlotBackground)));
                UIManager.AddUIElement(new ImageElement(spritePosition, spriteSize * 0.9f, 0, Color4.White, CraftingHelper.GetTextureForStationType(stations[i].Identifier)));
            }

            UIManager.AddUIElement(new OutlinedTextElement(new Vector2(0, -0.5f - addedSize), 0f, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, craftStationsString, 0.2f, TextElement.TextAlignment.TopLeft));

            if (Item.Burnable)
            {
                // The fire row goes below the station list by 0.4 per station. With two stations
                // and addedSize 0.3, the icon is at -1.1 - 0.3 - 0.8 = -2.2.
                UIManager.AddUIElement(new ImageElement(new Vector2(0.2f, -1.1f - addedSize - stations.Length * 2 * 0.2f), Vector2.One * 0.4f, 0, Color4.White, UISprites.Get(UISpriteID.Fire)));
                UIManager.AddUIElement(new OutlinedTextElement(new Vector2(0.6f, -1.2f - addedSize - stations.Length * 2 * 0.2f), 0f, Color4.White, Color4.Black, 0.01f, Font.DefaultFont, $"Burns {Item.BurningTicks} ticks", 0.2f, TextElement.TextAlignment.BottomLeft));
            }
                
            // The background is set after all elements are added, before the menu is ended and
            // finalized.
            UIManager.MenuBackground(UISprites.Get(UISpriteID.Blank), new Color4(0.2f, 0.2f, 0.2f, 0.7f), 0.1f);
            UIManager.FinalizeMenu(UIManager.EndMenu());
        }
        
        #endregion
    }
    
    /// <summary>
    /// The length is fixed when the inventory is created. Slot objects are created once and then
    /// changed in place, never replaced.
    /// </summary>
    private Slot[] _inventorySlots;

    public int TotalSlots => _inventorySlots.Length;
    
    /// <summary>
    /// Every slot starts empty and not take-only.
    /// </summary>
    public EntityInventory(int slotCount)
    {
        _inventorySlots = new Slot[slotCount];
        for (int i = 0; i < _inventorySlots.Length; i++)
            _inventorySlots[i] = new Slot(0, null, false);
    }

    /// <summary>
    /// Returns the live Slot, so changes the caller makes go straight into the inventory. An index
    /// outside 0 to TotalSlots - 1 throws.
    /// </summary>
    public Slot GetSlot(int index)
    {
        return _inventorySlots[index];
    }
    
    /// <summary>
    /// Sets the slot as given, without checking the count against MaxStackSize or the item against
    /// null.
    /// </summary>
    public void SetSlot(int index, Item? item, int count)
    {
        _inventorySlots[index].Item = item;
        _inventorySlots[index].ItemCount = count;
    }

    /// <summary>
    /// Tries to add an item to the inventory
    /// </summary>
    /// <param name="item">Item to be added</param>
    /// <param name="count">Amount of the item to be added</param>
    /// <returns>The amount of items that were not added. If the inventory is full this remainder is returned as the result of this function</returns>
    public int AddItemToInventory(Item item, int count = 1)
    {
        // The first pass tops up every existing stack of the same Item instance that has room, in
        // slot order. For example, with MaxStackSize 64, a stack of 60 and count 10: 4 go into
        // that stack and count becomes 6.
        for (var i = 0; i < _inventorySlots.Length; i++)
            if (_inventorySlots[i].Item != null && item == _inventorySlots[i].Item && _inventorySlots[i].ItemCount < item.MaxStackSize)
            {
                // Merge item
                if (_inventorySlots[i].ItemCount + count <= item.MaxStackSize)
                {
                    _inventorySlots[i].ItemCount += count;
                    return 0;
                }
                else
                {
                    // Takes the space left in this stack from the count.
                    count -= item.MaxStackSize - _inventorySlots[i].ItemCount;
                    _inventorySlots[i].ItemCount = item.MaxStackSize;
                }
            }

        // The second pass fills empty slots, at most one full stack each. Continuing the example,
        // the first empty slot gets 6 and the method returns 0. If there is no empty slot, the
        // method returns 6.
        for (var i = 0; i < _inventorySlots.Length; i++)
        {
            if (_inventorySlots[i].Item == null)
            {
                // Create item here
                _inventorySlots[i].Item = item;
                // A count of 150 with MaxStackSize 64 fills three empty slots with 64, 64 and 22.
                int countAdd = count > item.MaxStackSize ? item.MaxStackSize : count;
                _inventorySlots[i].ItemCount = countAdd;
                count -= countAdd;
                
                if (count == 0)
                    return 0;
            }
        }

        // Nonzero only when every slot was tried and items are still left.
        return count;
    }

    /// <summary>
    /// Tries to add to the inventory, if there are items left over the items will be dropped in the world
    /// </summary>
    /// <param name="item">Item to add to the inventory</param>
    /// <param name="count">Amount of the item to be added</param>
    /// <param name="dropLocation">Location of where the items will be dropped if the inventory is full</param>
    /// <param name="dropVelocity">Velocity of the dropped items if the inventory is full</param>
    public void AddToInventoryDropIfFull(Item item, int count, Vector3 dropLocation, Vector3 dropVelocity)
    {
        int remainder = AddItemToInventory(item, count);
        
        if (remainder == 0)
            return;
        
        // The whole remainder becomes one dropped entity, even when it is larger than a stack.
        DroppedItem.CreateNew(item, remainder, dropLocation, dropVelocity);
    }

    /// <summary>
    /// Drops every item in this inventory at the given location
    /// </summary>
    /// <param name="position">Location to drop the items</param>
    /// <param name="dropVelocity">Velocity of the dropped items</param>
    public void DropContents(Vector3 position, Vector3 dropVelocity)
    {
        // Each non-empty slot becomes one dropped entity at the same position and velocity. The
        // slots keep their contents afterwards.
        foreach (var slot in _inventorySlots)
        {
            if (slot.Item != null && slot.ItemCount > 0)
            {
                DroppedItem.CreateNew(slot.Item, slot.ItemCount, position, dropVelocity);
            }
        }
    }

    #region Save

    public void Save(StateStorage storage)
    {
        // Only slots with an item and a positive count are saved. Each record keeps its original
        // slot index, so the saved records are packed while their slots may have gaps.
        List<(int, Slot)> saveOrder = new();
        for (int i = 0; i < TotalSlots; i++)
        {
            Slot slot = GetSlot(i);
            if (slot.Item == null || slot.ItemCount == 0)
                continue;
            
            saveOrder.Add((i, slot));
        }
        
        // The record count is stored as a byte, and so is each slot index below.
        storage.SetByte("Slots", (byte)saveOrder.Count);
        
        for (int i = 0; i < saveOrder.Count; i++)
        {
            var (inventoryIndex, slot) = saveOrder[i];
            if (slot.Item == null || slot.ItemCount == 0)
                continue;
            
            // For example, with items in slots 0 and 5, record 0 stores index 0 and record 1
            // stores index 5, under keys Slot0ID/Slot0I/Slot0C and Slot1ID/Slot1I/Slot1C, and
            // Slots is 2.
            storage.SetString($"Slot{i}ID", slot.Item.Identifier.ToString());
            storage.SetByte($"Slot{i}I", (byte)inventoryIndex);
            storage.SetInt($"Slot{i}C", slot.ItemCount);
        }
    }

    /// <summary>
    /// Only the slots named in the saved records are written. Any other slot keeps what it held
    /// before the load.
    /// </summary>
    public void Load(StateStorage storage)
    {
        storage.GetByte("Slots", out byte slotCount);
        
        for (int i = 0; i < slotCount; i++)
        {
            storage.GetString($"Slot{i}ID", out string itemId);
            storage.GetByte($"Slot{i}I", out byte slotIndex);
            storage.GetInt($"Slot{i}C", out int count);

            // An identifier with no registered item gives null, and SetSlot stores that null with
            // the saved count.
            Item? item = ItemManager.GetItemByIdentifier(new Identifier(itemId));

            SetSlot(slotIndex, item, count);
        }
    }
    
    #endregion

    /// <summary>
    /// Renders the contents of a slot and, for stacks of more than one, an outlined count
    /// </summary>
    public static void RenderSlot(Vector2 position, Vector2 size, ImageElement slotContents, int count)
    {
        // The duplicated contents are moved by minus half the width on X and plus half the height
        // on Y from position. For example, size (40, 40) gives position + (-20, 20).
        UIManager.AddUIElement(slotContents.Duplicate().SetPosition(position - Vector2.UnitX * size.X / 2f + Vector2.UnitY * size.Y / 2f).SetSize(size));

        // A count of 0 or 1 draws no number.
        if (count <= 1)
            return;

        TextElement countText = new TextElement(new Vector2(position.X, position.Y), 0f, Color4.Black, Font.DefaultFont, count.ToString(), 20f, TextElement.TextAlignment.TopLeft);
        countText.SetTextAlignment(TextElement.TextAlignment.BottomRight);

        // Four white copies one unit off on each diagonal go under the black original, which is
        // added last, to form an outline.
        UIManager.AddUIElement(countText.Duplicate().Offset(new Vector2(1f, 1f)).SetColor(Color4.White));
        UIManager.AddUIElement(countText.Duplicate().Offset(new Vector2(1f, -1f)).SetColor(Color4.White));
        UIManager.AddUIElement(countText.Duplicate().Offset(new Vector2(-1f, 1f)).SetColor(Color4.White));
        UIManager.AddUIElement(countText.Duplicate().Offset(new Vector2(-1f, -1f)).SetColor(Color4.White));
        UIManager.AddUIElement(countText);
    }
}
