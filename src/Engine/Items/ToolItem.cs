using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;

namespace VoxelGame.Engine.Items;

/// <summary>
/// Item that defaults to tool type with no tool kind, bare hardness and a speed multiplier of 1.
/// </summary>
public class ToolItem : Item
{
    public override ItemType Type { get; protected set; } = ItemType.Tool;
    public override ToolType ToolType { get; protected set; } = ToolType.None;
    public override Hardness ToolHardness { get; protected set; } = Hardness.Bare;
    public override float EffectiveToolSpeedMultiplier { get; protected set; } = 1;
}
