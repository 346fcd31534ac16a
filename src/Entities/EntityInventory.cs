/*
 * Stores an entity's items in a fixed array of slots, each slot an item reference plus a count,
 * and draws one slot's icon and count to the UI. Slots are created once and then changed in place,
 * so a Slot returned by GetSlot reflects later SetSlot and AddItemToInventory calls. Adding an
 * item first tops up a matching stack and then falls back to the first empty slot.
 */
using OpenTK.Mathematics;
using VoxelGame.Items;
using VoxelGame.UI;

namespace VoxelGame.Entities
{
    public class EntityInventory
    {
        public class Slot
        {
            public byte ItemCount;
            public BaseItem Item;

            public Slot(byte itemCount, BaseItem item)
            {
                ItemCount = itemCount;
                Item = item;
            }
        }

        public enum InventoryUIType
        {
            Player,
            Furnace,
            Chest
        }

        public InventoryUIType UIType;

        private Slot[] _inventorySlots;
    
        public int TotalSlots
        {
            get
            {
                return _inventorySlots.Length;
            }
        }

        public EntityInventory(int slotCount)
        {
            // Every index is filled with an empty Slot (count 0, item null), so GetSlot returns a
            // non-null Slot for any index in range.
            _inventorySlots = new Slot[slotCount];

            for (int i = 0; i < _inventorySlots.Length; i++)
            {
                _inventorySlots[i] = new(0, null);
            }
        }

        public Slot GetSlot(int index)
        {
            return _inventorySlots[index];
        }

        /// <summary>
        /// Writes into the existing Slot object rather than replacing it, so references already
        /// handed out by GetSlot see the change.
        /// </summary>
        public void SetSlot(int index, BaseItem item, byte count)
        {
            _inventorySlots[index].Item = item;
            _inventorySlots[index].ItemCount = count;
        }

        /// <summary>
        /// Items match by reference, since BaseItem defines no equality of its own. The first pass
        /// adds one to the first matching stack below 64. The second pass puts one item in the
        /// first empty slot. Example: with slots [Dirt×64, Dirt×3, empty], adding Dirt gives Dirt×4
        /// in slot 1. Returns false when neither pass finds room.
        /// </summary>
        public bool AddItemToInventory(BaseItem item, byte count = 1)
        {
            for (int i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].Item != null && item == _inventorySlots[i].Item)
                {
                    if (_inventorySlots[i].ItemCount < 64)
                    {
                        _inventorySlots[i].ItemCount++;

                        return true;
                    }
                }
            }

            for (int i = 0; i < _inventorySlots.Length; i++)
            {
                if (_inventorySlots[i].Item == null)
                {
                    _inventorySlots[i].Item = item;
                    _inventorySlots[i].ItemCount = 1;

                    return true;
                }
            }

            return false;
        }

        public static void RenderSlot(Vector2 position, Vector2 size, ImageElement slotContents, byte count)
        {
            // The icon copy is moved left by size.X/2+10 and along Y by size.Y/2+10, so a 60×60
            // slot shifts it 40 units on each axis from the given position.
            UIManager.AddUIElement(slotContents.Duplicate().SetPosition(position - (Vector2.UnitX * size.X / 2 + Vector2.UnitX * 10) + (Vector2.UnitY * size.Y / 2 + Vector2.UnitY * 10)).SetSize(size));

            // A count of 0 or 1 draws no number.
            if (count <= 1) return;

            TextElement itemCount = new(new Vector2(position.X, position.Y), 0, Color4.Black, Font.DefaultFont, count.ToString(), 20, TextElement.TextAlignment.TopLeft);

            itemCount.SetTextAlignment(TextElement.TextAlignment.BottomRight);

            // Four white copies, each offset by one unit toward a different diagonal, are added
            // before the black text, so the black number is added last and sits inside a white
            // outline.
            UIManager.AddUIElement(itemCount.Duplicate().Offset(new Vector2(1f, 1f)).SetColor(Color4.White));
            UIManager.AddUIElement(itemCount.Duplicate().Offset(new Vector2(1f, -1f)).SetColor(Color4.White));
            UIManager.AddUIElement(itemCount.Duplicate().Offset(new Vector2(-1f, 1f)).SetColor(Color4.White));
            UIManager.AddUIElement(itemCount.Duplicate().Offset(new Vector2(-1f, -1f)).SetColor(Color4.White));
            UIManager.AddUIElement(itemCount);
        }
    }
}
