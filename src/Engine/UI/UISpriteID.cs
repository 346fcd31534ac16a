/*
 * Keys passed to UISprites.Get. WoodenGear is the basic workbench's station sprite.
 * ConstructValid, ConstructInvalid and Blank make up the material for the workbench's placement
 * ghost.
 */
namespace VoxelGame.Engine.UI
{
    public enum UISpriteID
    {
        Heart,
        MissingTexture,

        SlotHighlight,
        SlotBackground,

        Blank,

        WoodenGear,

        ConstructValid,
        ConstructInvalid,

        CookingArrow,
        CookingArrowBackground,

        Fire,
        FireBW,
    }
}
