using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;

namespace VoxelGame.Engine.Blocks
{
    /// <summary>
    /// Block entities that hold an inventory shown by a container menu.
    /// </summary>
    public interface IContainerBlockEntity
    {

        /// <summary>
        /// If a route of communication is added then you can use this to replace 
        /// the inventory when interacting with a Container Entity.
        /// </summary>
        public EntityInventory Inventory { get; }

        /// <summary>
        /// The display name of the Container Block's Inventory.
        /// </summary>
        public string ContainerName { get; }
    }
}
