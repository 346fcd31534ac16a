/*
 * A source of game content. After Initialize it hands over lists of blocks, items, recipes,
 * crafting stations and entity definitions for the engine to register.
 */
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;

namespace VoxelGame.Engine
{
    public interface IContentProvider
    {
        public void Initialize();

        public List<Block> GetBlocks();
        public List<Item> GetItems();
        public List<CraftingRecipe> GetRecipes();
        public List<CraftingStation> GetCraftingStations();
        public List<EntityDefinition> GetEntities();
    }
}
