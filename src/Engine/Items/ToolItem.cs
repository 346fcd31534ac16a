/*
 * Defines items that carry a tool type, a hardness and a speed multiplier, set by the constructor.
 */
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;

namespace VoxelGame.Engine.Items;

public class ToolItem : Item
{
    public override ItemType Type { get; protected set; } = ItemType.ToolItem;
    public override ToolType ToolType { get; protected set; } = ToolType.None;
    public override Hardness ToolHardness { get; protected set; } = Hardness.None;
    public override float EffectiveToolSpeedMultiplier { get; protected set; } = 1;

    /// <summary>
    /// The base call fixes the stack size at 1 and names no block. Because of that,
    /// AddItemToInventory never merges tools and puts each one in its own slot.
    /// </summary>
    public ToolItem(Identifier identifier, string name, string description, ToolType toolType, Hardness toolHardness, float effectiveToolSpeedMultiplier, Texture slotRenderTexture, MeshModel? worldModel)
        : base(identifier, name, description, 1, null, slotRenderTexture, worldModel)
    {
        // The base constructor set Type through the override above, so the tool type is set again.
        Type = ItemType.ToolItem;
        ToolType = toolType;
        ToolHardness = toolHardness;
        EffectiveToolSpeedMultiplier = effectiveToolSpeedMultiplier;
    }
}
