/*
 * The two ways a texture can be sampled: point (nearest texel) or linear (blended).
 */
namespace VoxelGame.Engine.Rendering
{
    public enum TextureFiltering
    {
        Point,
        Linear
    }
}
