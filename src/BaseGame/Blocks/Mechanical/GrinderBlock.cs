/*
 * Defines a rotatable grinder that fills ten cells. GetUsedPositions lists the absolute cells a
 * placement needs, and RenderGhost draws the model as a tinted preview while the player places it.
 * CreateBlockEntity builds a GrinderBlockEntity and passes it the same cells as offsets from the
 * origin. All three branch on rotation % 4 and must agree for each rotation, so a change to the
 * footprint has to be made in both cell tables. Interacting with the block looks up the entity at
 * the clicked position and opens its menu.
 */
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.UI;
using Model = VoxelGame.Engine.Rendering.Model;

namespace VoxelGame.BaseGame.Blocks.Mechanical;

/// <summary>
/// The item drops only when mined with a suitable tool (RequireToolForDrop). Breaking costs a
/// durability of 5 whatever the position or tool.
/// </summary>
public class GrinderBlock : Block, IBlockConstruct, IBlockEntityProvider
{
    #region Fields
    public override string DisplayName => "Grinder";

    public override Identifier Identifier { get; } = BaseContent.GrinderBlock; 

    public override bool RequireToolForDrop { get; protected set; } = true;
    /// <summary>
    /// Loot is a single entry for the grinder block item.
    /// </summary>
    public override LootTable DefaultLootTable { get; protected set; } =
        new LootTable().AddEntry(BaseContent.GrinderBlockItem, 1, 1f);

    public override RotationAvailability Rotatability => RotationAvailability.Cardinal;
    #endregion

    /// <summary>
    /// Only axes count as effective; every other tool type returns false.
    /// </summary>
    public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Axe;

    public override int GetBreakDurability(Vector3i position, ToolType type) => 5;

    /// <summary>
    /// The mesh comes from the GLTF loader when the block instance is built, and RenderGhost reuses
    /// it as the preview mesh. The property is nullable, so RenderGhost queues nothing if it is
    /// null.
    /// </summary>
    public override MeshModel? GeneralModel { get; protected set; } = 
        Model.GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/Grinder.glb");

    #region ConstructableBlock
    public override bool RequestsAdditionalCustomRender => true;

    /// <summary>
    /// For rotation 0 the layout has three rows. The first is 3 wide along X through the origin,
    /// and the second is 3 wide one step toward -Z. On top there is only the cell above the origin
    /// plus the three cells above the back row, ten cells in all. Rotations 1, 2 and 3 turn the
    /// back row to +X, +Z and -X, and the side axis becomes Z when the back row lies on X. Example:
    /// origin (10,64,3) at rotation 0 gives (10,64,3), (9,64,3), (11,64,3), (10,64,2) and so on,
    /// ending at (11,65,2).
    /// </summary>
    public Vector3i[] GetUsedPositions(Vector3i position, byte rotation)
    {
        // The modulo means a rotation of 5 uses the same layout as 1.
        return (rotation % 4) switch
        {
            // Z+ north
            0 =>
            [
                position, // position

                position - Vector3i.UnitX,
                position + Vector3i.UnitX,

                position - Vector3i.UnitZ,
                position - Vector3i.UnitX - Vector3i.UnitZ,
                position + Vector3i.UnitX - Vector3i.UnitZ,

                

                position + Vector3i.UnitY, // direction Y+

                position - Vector3i.UnitZ + Vector3i.UnitY,
                position - Vector3i.UnitX - Vector3i.UnitZ + Vector3i.UnitY,
                position + Vector3i.UnitX - Vector3i.UnitZ + Vector3i.UnitY,
            ],
            1 =>
            [
                position, // position

                position - Vector3i.UnitZ,
                position + Vector3i.UnitZ,

                position + Vector3i.UnitX,
                position - Vector3i.UnitZ + Vector3i.UnitX,
                position + Vector3i.UnitZ + Vector3i.UnitX,



                position + Vector3i.UnitY, // direction Y+

                position + Vector3i.UnitX + Vector3i.UnitY,
                position - Vector3i.UnitZ + Vector3i.UnitX + Vector3i.UnitY,
                position + Vector3i.UnitZ + Vector3i.UnitX + Vector3i.UnitY,
            ],
            2 =>
            [
                position, // position

                position - Vector3i.UnitX,
                position + Vector3i.UnitX,

                position + Vector3i.UnitZ,
                position - Vector3i.UnitX + Vector3i.UnitZ,
                position + Vector3i.UnitX + Vector3i.UnitZ,



                position + Vector3i.UnitY, // direction Y+

                position + Vector3i.UnitZ + Vector3i.UnitY,
                position - Vector3i.UnitX + Vector3i.UnitZ + Vector3i.UnitY,
                position + Vector3i.UnitX + Vector3i.UnitZ + Vector3i.UnitY,
            ],
            3 =>
            [
                position, // position

                position - Vector3i.UnitZ,
                position + Vector3i.UnitZ,

                position - Vector3i.UnitX,
                position - Vector3i.UnitZ - Vector3i.UnitX,
                position + Vector3i.UnitZ - Vector3i.UnitX,



                position + Vector3i.UnitY, // direction Y+

                position - Vector3i.UnitX + Vector3i.UnitY,
                position - Vector3i.UnitZ - Vector3i.UnitX + Vector3i.UnitY,
                position + Vector3i.UnitZ - Vector3i.UnitX + Vector3i.UnitY,
            ],
            _ => throw new NotImplementedException($"Rotation {rotation} not supported by {nameof(GrinderBlock)}!"),
        };
    }

    /// <summary>
    /// The preview is drawn with the ConstructValid sprite when buildable is true and
    /// ConstructInvalid otherwise, plus the Blank sprite as the second texture.
    /// </summary>
    public void RenderGhost(Vector3i position, byte rotation, bool buildable)
    {
        // x stays 0 in every branch, so only the yaw from y turns the model.
        float x = 0;
        float y = 0;

        // This yaw table is the same one GrinderBlockEntity.Render uses for the held items, so the
        // preview and the item display face the same way.
        switch (rotation % 4)
        {
            case 0: // Z+ north
                y = -90;
                break;
            case 1: // X+ east
                y = 180;
                break;
            case 2: // Z- south
                y = 90;
                break;
            case 3: // X- west
                y = 0;
                break;
        }

        // OpenTK multiplies row vectors, so the model is rotated about its own origin first and
        // then moved to the cell centre. An origin of (10,64,3) lands at (10.5,64.5,3.5).
        GeneralModel?.QueueRenderables(
            Matrix4.CreateRotationX(MathHelper.DegreesToRadians(x)) *
            Matrix4.CreateRotationY(MathHelper.DegreesToRadians(y)) *
            Matrix4.CreateTranslation(position + Vector3.One / 2),
            
            new("Construct Ghost", Renderer.StandardShader,
            UISprites.Get(buildable ? UISpriteID.ConstructValid : UISpriteID.ConstructInvalid), 
                UISprites.Get(UISpriteID.Blank)));
    }

    /// <summary>
    /// Each offset list is the GetUsedPositions list for the same rotation without the origin,
    /// written relative to it. That gives nine offsets, so the entity's filler cells cover exactly
    /// the placed footprint.
    /// </summary>
    public BlockEntity CreateBlockEntity(Vector3i position, byte rotation)
    {
        Vector3i[] fillerOffsets;

        switch (rotation % 4)
        {
            case 0:
                fillerOffsets =
                [
                    -Vector3i.UnitX,
                    Vector3i.UnitX,

                    -Vector3i.UnitZ,
                    -Vector3i.UnitX - Vector3i.UnitZ,
                    Vector3i.UnitX - Vector3i.UnitZ,



                    Vector3i.UnitY,

                    -Vector3i.UnitZ + Vector3i.UnitY,
                    -Vector3i.UnitX - Vector3i.UnitZ + Vector3i.UnitY,
                    Vector3i.UnitX - Vector3i.UnitZ + Vector3i.UnitY,
                ];
                break;
            case 1:
                fillerOffsets =
                [
                    -Vector3i.UnitZ,
                    Vector3i.UnitZ,

                    Vector3i.UnitX,
                    -Vector3i.UnitZ + Vector3i.UnitX,
                    Vector3i.UnitZ + Vector3i.UnitX,



                    Vector3i.UnitY,

                    Vector3i.UnitX + Vector3i.UnitY,
                    -Vector3i.UnitZ + Vector3i.UnitX + Vector3i.UnitY,
                    Vector3i.UnitZ + Vector3i.UnitX + Vector3i.UnitY,
                ];
                break;
            case 2:
                fillerOffsets =
                [
                    -Vector3i.UnitX,
                    Vector3i.UnitX,

                    Vector3i.UnitZ,
                    -Vector3i.UnitX + Vector3i.UnitZ,
                    Vector3i.UnitX + Vector3i.UnitZ,



                    Vector3i.UnitY,

                    Vector3i.UnitZ + Vector3i.UnitY,
                    -Vector3i.UnitX + Vector3i.UnitZ + Vector3i.UnitY,
                    Vector3i.UnitX + Vector3i.UnitZ + Vector3i.UnitY,
                ];
                break;
            case 3:
                fillerOffsets =
                [
                    -Vector3i.UnitZ,
                    Vector3i.UnitZ,

                    -Vector3i.UnitX,
                    -Vector3i.UnitZ - Vector3i.UnitX,
                    Vector3i.UnitZ - Vector3i.UnitX,



                    Vector3i.UnitY,

                    -Vector3i.UnitX + Vector3i.UnitY,
                    -Vector3i.UnitZ - Vector3i.UnitX + Vector3i.UnitY,
                    Vector3i.UnitZ - Vector3i.UnitX + Vector3i.UnitY,
                ];
                break;

            default: throw new NotImplementedException($"Rotation {rotation} not supported by {nameof(GrinderBlock)}!");
        }

        // The offsets stay relative; the entity constructor receives them along with the origin
        // and rotation.
        return new GrinderBlockEntity(position, rotation, fillerOffsets);
    }

    #endregion

    #region IBlockEntityProvider
    /// <summary>
    /// The entity is looked up at the clicked position. If it is missing or is not a
    /// GrinderBlockEntity, `throw null` raises a NullReferenceException; otherwise the menu opens
    /// and the method returns true.
    /// </summary>
    public override bool OnPlayerInteracted(PlayerEntity player, Vector3i position, ToolType heldTool)
    {
        GrinderBlockEntity entity = GetBlockEntity(position) as GrinderBlockEntity ?? throw null!;
        entity.OpenUI(player);

        return true;
    }
    #endregion
}
