/*
 * Registry of all items keyed by ItemId, filled once by Initialize. Each item gets its slot image
 * when it is registered: a forced sprite if one is given, otherwise the first texture of the block
 * it stands for, otherwise the missing-texture sprite. Lookups of unregistered ids return
 * _defaultItem, which Initialize sets by looking up ItemId.Invalid after registration.
 */
using VoxelGame.Blocks;
using VoxelGame.UI;
using OpenTK.Mathematics;

namespace VoxelGame.Items
{
    public static class ItemManager
    {
        private static readonly Dictionary<ItemId, BaseItem> _items = new();

        private static BaseItem _defaultItem;

        public static BaseItem GetItemByID(ItemId item)
        {
            if (_items.TryGetValue(item, out BaseItem itemToGet))
            {
                return itemToGet;
            }

            return _defaultItem;
        }

        /// <summary>
        /// The default is looked up only after AddAllItems has filled the table. Calling Initialize
        /// a second time throws, because Dictionary.Add rejects the duplicate ids.
        /// </summary>
        public static void Initialize()
        {
            AddAllItems();

            _defaultItem = GetItemByID(ItemId.Invalid);
        }

        private static void AddAllItems()
        {
            // Items that carry a BlockIDs get their slot image from that block's first texture.
            AddItem(new BaseItem("Grass Block", "A dirt block with some grass on it", 64, ItemId.Grass, ItemType.Block, BlockIDs.Grass));
            AddItem(new BaseItem("Dirt", "A piece of dirt", 64, ItemId.Dirt, ItemType.Block, BlockIDs.Dirt));
            AddItem(new BaseItem("Stone", "A bit rough around the edges", 64, ItemId.Stone, ItemType.Block, BlockIDs.Stone));
            AddItem(new BaseItem("Oak Wood", "Piece of an oak tree, should be useful", 64, ItemId.OakWoodLog, ItemType.Block, BlockIDs.OakWoodLog));
            AddItem(new BaseItem("Oak Leaves", "A pile of leaves from an oak tree", 64, ItemId.OakLeaves, ItemType.Block, BlockIDs.OakLeaves));
            AddItem(new BaseItem("Grass", "Some blades of grass", 64, ItemId.GrassBlades, ItemType.Block, BlockIDs.GrassBlades));
            AddItem(new BaseItem("Dandelion", "Pretty yellow flower!", 64, ItemId.Dandelion, ItemType.Block, BlockIDs.Dandelion));
            AddItem(new BaseItem("Oak Planks", "Finely crafted pieces of oak wood", 64, ItemId.OakWoodPlanks, ItemType.Block, BlockIDs.OakWoodPlanks));

            // Stick has no block, so it gets a forced sprite instead.
            AddItem(new BaseItem("Stick", "It's a stick... Wack", 64, ItemId.Stick, ItemType.Block), UISpriteID.Stick);

            // The wooden tools have neither a block nor a forced sprite, so they fall through to
            // the missing-texture image.
            AddItem(new BaseItem("Wooden Axe", "May I axe you a question?", 64, ItemId.WoodenAxe, ItemType.Block));
            AddItem(new BaseItem("Wooden Shovel", "This gets pretty deep, at least in dirt.", 64, ItemId.WoodenShovel, ItemType.Block));
            AddItem(new BaseItem("Wooden Pickaxe", "Breaking ground!", 64, ItemId.WoodenPickaxe, ItemType.Block));
            AddItem(new BaseItem("Wooden Sword", "May as well get to the point then..", 64, ItemId.WoodenSword, ItemType.Block));

            AddItem(new BaseItem("Crafting Table", "Endless possibilities, actually it's 900,072,552,870,199,296", 64, ItemId.CraftingTable, ItemType.Block, BlockIDs.CraftingTable));
        }

        /// <summary>
        /// Every template is 60×60 at the origin with a white tint; RenderSlot repositions and
        /// resizes duplicates of it.
        /// </summary>
        private static void GenerateSlotRender(BaseItem item, UISpriteID? forcedSlotSprite)
        {
            if (forcedSlotSprite != null)
            {
                item.SetSlotRender(new ImageElement(Vector2.Zero, new Vector2(60, 60), 0f, Color4.White, UISprites.Get(forcedSlotSprite.Value)));
            }
            else if (item.BlockContent != null)
            {
                BaseBlock itemBlock = BlockManager.GetBlockByID(item.BlockContent.Value);

                // A block that lists no textures would make the [0] index below fail, so it gets
                // the missing-texture sprite.
                if (itemBlock.UsedTextures.Length == 0)
                {
                    item.SetSlotRender(new ImageElement(Vector2.Zero, new Vector2(60, 60), 0f, Color4.White, UISprites.Get(UISpriteID.MissingTexture)));

                    return;
                }

                int blockTexture = BlockManager.GetBlockTexture(itemBlock.UsedTextures[0]);

                item.SetSlotRender(new ImageElement(Vector2.Zero, new Vector2(60, 60), 0f, Color4.White, blockTexture));
            }
            else
            {
                item.SetSlotRender(new ImageElement(Vector2.Zero, new Vector2(60, 60), 0f, Color4.White, UISprites.Get(UISpriteID.MissingTexture)));
            }
        }

        /// <summary>
        /// The slot render is built before the item is stored, and Dictionary.Add throws on an id
        /// that is already registered.
        /// </summary>
        private static void AddItem(BaseItem item, UISpriteID? forcedSlotSprite = null)
        {
            GenerateSlotRender(item, forcedSlotSprite);

            _items.Add(item.ID, item);
        }
    }
}
