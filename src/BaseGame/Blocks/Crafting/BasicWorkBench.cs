/*
 * A two-cell crafting workbench. Interacting with it opens the basic workbench crafting station
 * through CraftingBenchBlock. The rotation modulo 4 picks which neighbour cell the second half
 * takes: 0 is +X, 1 is +Z, 2 is -X and 3 is -Z. GetUsedPositions reports absolute cells, the
 * origin plus that neighbour. CreateBlockEntity passes only the relative neighbour offset to
 * BasicWorkBenchEntity. RenderGhost draws the glTF model as a placement preview, turned to match
 * the same rotation.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.BaseGame.UIMenus;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine.UI;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Rendering.Model;

namespace VoxelGame.BaseGame.Blocks.Crafting
{
    public class BasicWorkBench : CraftingBenchBlock, IBlockEntityProvider, IBlockConstruct
    {
        public override Engine.Identifier Identifier { get; } = BaseContent.BasicWorkBenchBlock;

        public override LootTable DefaultLootTable { get; protected set; } =
            new LootTable().AddEntry(BaseContent.BasicWorkBenchBlockItem, 1);

        public override MeshModel GeneralModel { get; protected set; } =
            GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/BasicWorkbench.glb");

        /// <summary>
        /// The station identifier and the WoodenGear sprite go to CraftingBenchBlock, which uses
        /// them when it opens the menu.
        /// </summary>
        public BasicWorkBench() : base(BaseContent.BasicWorkbenchCraftingStation, UISpriteID.WoodenGear) { }

        public override string DisplayName => "Basic Workbench";
        
        public override RotationAvailability Rotatability => RotationAvailability.Cardinal;
        
        public override bool RequestsAdditionalCustomRender => true;
        
        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType == ToolType.Axe;

        public override int GetBreakDurability(Vector3i position, ToolType type) => 4;

        /// <summary>
        /// The filler offsets are relative to position. They must name the same neighbour that
        /// GetUsedPositions gives for the same rotation, or the entity and the occupied cells
        /// disagree.
        /// </summary>
        public BlockEntity CreateBlockEntity(Vector3i position, byte rotation)
        {
            Vector3i[] used;
            // Only rotation modulo 4 matters, so for example rotation 5 acts as 1 and puts the
            // filler at +Z.
            switch (rotation % 4)
            {
                case 0:
                    used = [Vector3i.UnitX];
                    break;

                case 1:
                    used = [Vector3i.UnitZ];
                    break;

                case 2:
                    used = [-Vector3i.UnitX];
                    break;
                
                case 3:
                    used = [-Vector3i.UnitZ];
                    break;

                default: 
                    throw new NotImplementedException($"Rotation {rotation} not supported by {nameof(BasicWorkBench)}!");
            }

            return new BasicWorkBenchEntity(position, rotation, used);
        }

        /// <summary>
        /// This returns the origin first and then the neighbour chosen by rotation modulo 4. For
        /// rotation 2 at (10,0,3), it returns (10,0,3) and (9,0,3).
        /// </summary>
        public Vector3i[] GetUsedPositions(Vector3i position, byte rotation)
        {
            Vector3i[] used;

            switch (rotation % 4)
            {
                case 0:
                    used = [position, position + Vector3i.UnitX];
                    break;

                case 1:
                    used = [position, position + Vector3i.UnitZ];
                    break;

                case 2:
                    used = [position, position - Vector3i.UnitX];
                    break;

                case 3:
                    used = [position, position - Vector3i.UnitZ];
                    break;

                default:
                    throw new NotImplementedException($"Rotation {rotation} not supported by {nameof(BasicWorkBench)}!");
            }

            return used;
        }

        public void RenderGhost(Vector3i position, byte rotation, bool buildable)
        {
            float yRot = 0f;

            // The angles are 0 → -90°, 1 → 180°, 2 → 90° and 3 → 0°. These turn the model toward
            // the same neighbour that GetUsedPositions picks.
            switch (rotation % 4)
            {
                case 0:
                    yRot = -90f;
                    break;

                case 1:
                    yRot = 180f;
                    break;

                case 2:
                    yRot = 90f;
                    break;
                
                case 3:
                    yRot = 0f;
                    break;
            }

            var modelRotation = new Vector2(yRot, 0);

            // The steps apply from left to right. The model is scaled to 0.99, lowered by 0.5,
            // turned about Y, and then moved to (x+0.5, y+1, z+0.5), so its origin ends at half a
            // block above the cell's base and centred on X and Z.
            var transform = Matrix4.CreateScale(.99f) * Matrix4.CreateTranslation(0, -0.5f, 0f) *
                            Matrix4.CreateRotationX(MathHelper.DegreesToRadians(0)) *
                            Matrix4.CreateRotationY(MathHelper.DegreesToRadians(modelRotation.X)) *
                            Matrix4.CreateRotationZ(MathHelper.DegreesToRadians(modelRotation.Y)) *
                            Matrix4.CreateTranslation(position.X + .5f, position.Y + 1, position.Z + .5f);

            // The material's first texture is ConstructValid or ConstructInvalid, depending on
            // buildable, and its second is Blank. If GeneralModel is null, nothing is queued.
            GeneralModel?.QueueRenderables(transform, new Material("Construct Ghost", Renderer.StandardShader, UISprites.Get(buildable ? UISpriteID.ConstructValid : UISpriteID.ConstructInvalid), UISprites.Get(UISpriteID.Blank), null, 0f, 1f));
        }
    }

    /// <summary>
    /// This adds nothing of its own. It passes the position, rotation and relative filler offsets
    /// to BlockEntityConstruct.
    /// </summary>
    public class BasicWorkBenchEntity : BlockEntityConstruct
    {
        public BasicWorkBenchEntity(Vector3i blockPosition, byte rotation, Vector3i[] fillerOffsets) : base(blockPosition, rotation, fillerOffsets)
        {
        }
    }
}
