using VoxelGame.BaseGame;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;

namespace VoxelGame.Engine
{
    public static class ContentManager
    {
        /// <summary>
        /// Registers the base game's content, once, from the first world. Each step reads what the
        /// earlier ones registered: items look up block models, stations and recipes look up items.
        /// </summary>
        public static void LoadAllContent()
        {
            IContentProvider provider = new BaseContent();
            provider.Initialize();

            BlockManager.Initialize(provider.GetBlocks());

            List<Item> items = provider.GetItems();
            ItemManager.Initialize(items);
            foreach (Item item in items)
            {
                item.Initialize();
            }

            List<CraftingStation> stations = provider.GetCraftingStations();
            CraftingHelper.Initialize(provider.GetRecipes(), stations);

            EntityManager.Initialize(provider.GetEntities());
        }
    }
}
