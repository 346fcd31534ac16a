using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine.Items;

namespace VoxelGame.Engine.Blocks;

/// <summary>
/// Invisible, solid block in the extra cells of a standing construct (BlockEntityConstruct).
/// Breaking or using it breaks or uses the construct's origin block, with the origin's tool rules
/// and durability; a filler without a construct breaks at once and drops nothing.
/// </summary>
public class ConstructFillerBlock : Block
{
    public static readonly Identifier FillerIdentifier = new("Engine", "ConstructFiller");

    public override Identifier Identifier => FillerIdentifier;
    public override string DisplayName => "Construct";

    public override bool IsEffectiveTool(Vector3i position, ToolType toolType) =>
        GetOrigin(position, out Vector3i origin, out Block block) && block.IsEffectiveTool(origin, toolType);

    public override int GetBreakDurability(Vector3i position, ToolType type) =>
        GetOrigin(position, out Vector3i origin, out Block block) ? block.GetBreakDurability(origin, type) : 0;

    public override bool OnPlayerInteracted(PlayerEntity player, Vector3i position, ToolType heldTool) =>
        GetOrigin(position, out Vector3i origin, out _) && BlockManager.Interact(origin, player, heldTool);

    public override void OnExternalBroke(Vector3i position)
    {
        if (GetOrigin(position, out Vector3i origin, out _))
            BlockManager.BreakBlock(origin);
    }

    public override void OnPlayerBroke(PlayerEntity player, Vector3i position, ToolType tool, Hardness toolHardness)
    {
        if (GetOrigin(position, out Vector3i origin, out _))
            BlockManager.BreakBlock(origin, tool, toolHardness, player);
    }

    private static bool GetOrigin(Vector3i position, out Vector3i origin, out Block block)
    {
        block = null!;
        origin = BlockEntityConstruct.GetConstruct(position)?.BlockPosition ?? position;
        return origin != position && BlockManager.GetBlock(origin, out block);
    }
}
