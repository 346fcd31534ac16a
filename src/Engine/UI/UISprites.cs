/*
 * Keeps a static table of UI textures that Initialize loads once and Get fetches by ID. An ID that
 * is missing from the table falls back to the missing-texture sprite. Get throws if that sprite is
 * missing too, for example when Get runs before Initialize.
 */
using VoxelGame.Engine.Rendering;

namespace VoxelGame.Engine.UI;

public static class UISprites
{
    private static readonly Dictionary<UISpriteID, Texture> _loadedTextures = new();
    
    /// <summary>
    /// Recurses at most once: a failed lookup retries with MissingTexture, which either returns a
    /// texture or throws.
    /// </summary>
    public static Texture Get(UISpriteID id)
    {
        if (_loadedTextures.TryGetValue(id, out Texture? texture) && texture != null)
            return texture;
        
        if (id == UISpriteID.MissingTexture)
            throw new Exception("MISSING TEXTURE IS MISSING, CASCADING ISSUE!");

        return Get(UISpriteID.MissingTexture);
    }
    
    /// <summary>
    /// Must run once before Get; a second call throws because Dictionary.Add rejects duplicate
    /// keys. Paths are relative to the working directory. The slot textures use linear filtering,
    /// and the rest use point filtering.
    /// </summary>
    public static void Initialize()
    {
        //Texture slots
        _loadedTextures.Add(UISpriteID.SlotHighlight, OpenGLGen.LoadTexture("Slot Highlight", "./Engine/Textures/SlotHighlight.png", TextureFiltering.Linear));
        _loadedTextures.Add(UISpriteID.SlotBackground, OpenGLGen.LoadTexture("Slot Background", "./Engine/Textures/SlotBackground.png", TextureFiltering.Linear));
        
        //Misc textures
        _loadedTextures.Add(UISpriteID.Blank, OpenGLGen.LoadTexture("Blank", "./Engine/Textures/Blank.png", TextureFiltering.Point));
        _loadedTextures.Add(UISpriteID.Heart, OpenGLGen.LoadTexture("Full Heart", "./Engine/Textures/FullHeart.png", TextureFiltering.Point));
        // Every fallback in Get depends on this entry being present; without it, Get throws its
        // exception.
        _loadedTextures.Add(UISpriteID.MissingTexture, OpenGLGen.LoadTexture("Missing Texture", "./Engine/Textures/MissingTexture.png", TextureFiltering.Point));
        // The WoodenGear ID is loaded from the game icon image.
        _loadedTextures.Add(UISpriteID.WoodenGear, OpenGLGen.LoadTexture("Wooden Gear", "./Engine/Textures/GameIcon.png", TextureFiltering.Point));
        
        //Building UI
        _loadedTextures.Add(UISpriteID.ConstructValid, OpenGLGen.LoadTexture("Construct Valid", "./Engine/Textures/ConstructValid.png", TextureFiltering.Point));
        _loadedTextures.Add(UISpriteID.ConstructInvalid, OpenGLGen.LoadTexture("Construct Invalid", "./Engine/Textures/ConstructInvalid.png", TextureFiltering.Point));
        
        //Crafting UI
        _loadedTextures.Add(UISpriteID.CookingArrow, OpenGLGen.LoadTexture("Cooking Arrow", "./Engine/Textures/CookingArrow.png", TextureFiltering.Point));
        _loadedTextures.Add(UISpriteID.CookingArrowBackground, OpenGLGen.LoadTexture("Cooking Arrow Background", "./Engine/Textures/CookingArrowBackground.png", TextureFiltering.Point));
        
        //Fuel UI
        _loadedTextures.Add(UISpriteID.Fire, OpenGLGen.LoadTexture("Fire", "./Engine/Textures/FireIcon.png", TextureFiltering.Point));
        _loadedTextures.Add(UISpriteID.FireBW, OpenGLGen.LoadTexture("Fire Black White", "./Engine/Textures/FireIconBlackAndWhite.png", TextureFiltering.Point));
    }
}
