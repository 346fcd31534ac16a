using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;
using VoxelGame.Engine.UI;
using VoxelGame.BaseGame.Entities;

namespace VoxelGame.Engine.Items;

/// <summary>
/// Base definition of an item; subclasses override the type and tool properties, and the setters
/// return this so calls can be chained at registration.
/// </summary>
public class Item
{
    public Identifier Identifier { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    public int MaxStackSize { get; private set; }
    public virtual ItemType Type { get; protected set; }
    public virtual ToolType ToolType { get; protected set; }
    public virtual Hardness ToolHardness { get; protected set; }
    public virtual float EffectiveToolSpeedMultiplier { get; protected set; }
    public Identifier? RepresentingBlockIdentifier { get; }
    public bool Burnable { get; protected set; }
    public int BurningTicks { get; protected set; }

    public float RenderScale { get; private set; }

    /// <summary>
    /// Hand offset for the scale ^
    /// </summary>
    public Vector3 HandOffset { get; private set; }

    /// <summary>
    /// Render offset for the scale ^
    /// </summary>
    public Vector3 WorldOffset { get; private set; }

    /// <summary>
    /// Model used for rendering as an item in world or in hand
    /// </summary>
    public MeshModel? WorldModel { get; protected set; }
    
    /// <summary>
    /// The image used to render the item in the inventory
    /// </summary>
    public Texture? SlotRenderTexture { get; }

    public Item(Identifier identifier, string name, string description, int maxStackSize, Identifier? representingBlock, Texture slotRenderTexture, MeshModel? worldModel)
    {
        Identifier = identifier;
        Name = name;
        Description = description;
        MaxStackSize = maxStackSize;
        Type = representingBlock.HasValue ? ItemType.BlockItem : ItemType.Item;
        RepresentingBlockIdentifier = representingBlock;
        SlotRenderTexture = slotRenderTexture;
        WorldModel = worldModel;
        // A one-unit block model is drawn a quarter block wide in hand and on the ground.
        RenderScale = 0.25f;
    }

    /// <summary>
    /// Builds a world model from the slot texture only when one exists and no model was set, so a
    /// model assigned by a subclass is never overwritten.
    /// </summary>
    public virtual void Initialize()
    {
        // Every textured item shares one default mesh; the copy swaps in a material named after
        // this item's identifier.
        if (SlotRenderTexture != null && WorldModel == null)
            WorldModel = GLTFLoader.GetOrLoadModel("./Engine/Models/ItemModelDefault.glb")
                .CopyWithNewMaterialTextures(new Dictionary<string, Material>
                {
                    {"All", new Material(Identifier.ToString(), Renderer.StandardShader, SlotRenderTexture, UISprites.Get(UISpriteID.Blank))}
                });
    }

    public Item SetBurnProperties(int burningTicks)
    {
        // Zero or negative ticks make the item not burnable, yet the raw value is still stored.
        Burnable = burningTicks > 0;
        BurningTicks = burningTicks;

        return this;
    }
    
    /// <summary>
    /// Only supplied arguments overwrite their property, so a call with no arguments changes
    /// nothing.
    /// </summary>
    public Item SetRenderProperties(float? renderScale = null, Vector3? handOffset = null, Vector3? worldOffset = null)
    {
        if (renderScale.HasValue)
            RenderScale = renderScale.Value;

        if (handOffset.HasValue)
            HandOffset = handOffset.Value;

        if (worldOffset.HasValue)
            WorldOffset = worldOffset.Value;

        return this;
    }
    
    #region Item interactions

    /// <summary>
    /// Called when this item is the only thing in the hand and the mouse button for primary interaction was clicked
    /// </summary>
    /// <param name="player">Player us in</param>
    /// <param name="interactedPosition">Position of the block being interacted with</param>
    /// <param name="interactedBlock">The block being interacted with</param>
    public virtual void OnPrimaryAction(PlayerEntity player, Vector3i? interactedPosition, Block? interactedBlock) { }

    /// <summary>
    /// Called when this item is the only thing in the hand and the mouse button for secondary interaction was clicked
    /// </summary>
    /// <param name="player">Player us in</param>
    /// <param name="interactedPosition">Position of the block being interacted with</param>
    /// <param name="interactedBlock">The block being interacted with</param>
    public virtual void OnSecondaryAction(PlayerEntity player, Vector3i? interactedPosition, Block? interactedBlock) { }

    #endregion
}
