/*
 * Describes one kind of item: its name, description, stack cap, type, id, an optional block it
 * stands for, and the image used in inventory slots. The world-render and primary/secondary action
 * hooks do nothing in this base class. The slot image starts null and is supplied afterwards
 * through SetSlotRender.
 */
using VoxelGame.Blocks;
using VoxelGame.UI;

namespace VoxelGame.Items
{
    public class BaseItem
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public byte MaxStackSize { get; private set; }
        public ItemType Type { get; private set; }
        public ItemId ID { get; private set; }
        public BlockIDs? BlockContent { get; private set; }
        protected ImageElement _slotRender;

        public BaseItem(string name, string description, byte maxStackCount, ItemId id, ItemType type = ItemType.Block, BlockIDs? block = null)
        {
            Name = name;
            Description = description;
            MaxStackSize = maxStackCount;
            _slotRender = null;
            ID = id;
            Type = type;
            BlockContent = block;
        }

        /// <summary>
        /// Returns a duplicate so callers can move or resize it without altering the shared
        /// template; it throws NullReferenceException if SetSlotRender has not been called yet.
        /// </summary>
        public virtual ImageElement GetSlotRender()
        {
            return _slotRender.Duplicate();
        }

        public virtual void GetWorldRender()
        {

        }

        public virtual void OnPrimaryAction()
        {

        }

        public virtual void OnSecondaryAction()
        {

        }

        public void SetSlotRender(ImageElement slotRender)
        {
            _slotRender = slotRender;
        }
    }
}
