/*
 * Defines the oak wood log, a directional block that drops itself and breaks best with an axe. It
 * uses one side texture and one top texture.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.Wood;

public class OakWoodLog : Block
{
    public override Identifier Identifier { get; } = BaseContent.OakWoodLogBlock;

    public override string DisplayName => "Oak Wood Log";

    public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.OakWoodLogBlockItem, 1, 1f);

    /// <summary>
    /// Three texture paths, the second and third being the same top texture.
    /// </summary>
    public override BlockModel MeshingModel { get; } = new([
        "./BaseGame/Blocks/Textures/Wood.png",
        "./BaseGame/Blocks/Textures/WoodTop.png",
        "./BaseGame/Blocks/Textures/WoodTop.png"
    ], true);

    public override RotationAvailability Rotatability => RotationAvailability.Directional;

    public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Axe;

    public override int GetBreakDurability(Vector3i position, ToolType type) => 4;
}
