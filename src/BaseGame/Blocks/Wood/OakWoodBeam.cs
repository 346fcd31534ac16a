/*
 * Defines the oak wood beam, a directional block drawn from a glTF model. It requests an extra
 * custom render pass and breaks best with an axe.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;

namespace VoxelGame.BaseGame.Blocks.Wood;

public class OakWoodBeam : Block
{
    public override Identifier Identifier { get; } = BaseContent.OakWoodBeamBlock;
    public override string DisplayName => "Oak Wood Beam";
    public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.OakWoodBeamBlockItem, 1, 1f);
    public override RotationAvailability Rotatability => RotationAvailability.Directional;
    /// <summary>
    /// Inset by 1/16 on X and Z at full height, so the collider is 14/16 wide.
    /// </summary>
    public override Box3 Collider { get; } = new(new Vector3(1 / 16f, 0, 1 / 16f), new Vector3(15 / 16f, 1, 15 / 16f));

    public override MeshModel GeneralModel { get; protected set; } = GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/OakBeam.glb");

    public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Axe;
    /// <summary>
    /// Same durability as the oak log and planks.
    /// </summary>
    public override int GetBreakDurability(Vector3i position, ToolType type) => 4;
    public override bool RequestsAdditionalCustomRender => true;
}
