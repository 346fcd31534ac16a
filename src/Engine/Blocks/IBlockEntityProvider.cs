using OpenTK.Mathematics;

namespace VoxelGame.Engine.Blocks
{
    public interface IBlockEntityProvider
    {
        /// <summary>
        /// The rotation is passed through so the entity can orient itself.
        /// </summary>
        public BlockEntity CreateBlockEntity(Vector3i position, byte rotation); // Is called for when a block entity is needed!
    }
}
