/*
 * Identifiers for the sprites drawn by the user interface.
 */
namespace VoxelGame.UI;

public enum UISpriteID
{
    Crosshair,
    HotbarBackground,
    Heart,
    HalfHeart,
    EmptyHeart,
    MissingTexture,
    Stick,
}
