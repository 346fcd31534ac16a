/*
 * The rotation modes a block can allow. BasicWorkBench declares Cardinal and uses rotation modulo
 * 4.
 */
namespace VoxelGame.Engine.Blocks
{
    public enum RotationAvailability
    {
        None,
        Cardinal,
        Directional,
        All,
        Vertical
    }
}
