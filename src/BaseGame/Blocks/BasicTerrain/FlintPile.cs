/*
 * A small flint pile that drops one flint item. It breaks with any tool in a single hit of
 * durability, and it breaks itself when the block beneath it is destroyed. Its collider is a thin
 * slab inset from the cell edges, and it uses an OBJ rock-pile model.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.BasicTerrain
{
    public class FlintPile : Block
    {
        public override Engine.Identifier Identifier { get; } = BaseContent.FlintPileBlock;
        public override string DisplayName => "Flint Pile";
        public override PhysicsInteraction PhysicsInteraction => PhysicsInteraction.Interactable;
        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.FlintItem, 1);

        /// <summary>
        /// The box runs from (0.1, 0, 0.1) to (0.9, 0.14, 0.9), so it is inset 0.1 on X and Z and
        /// is 0.14 tall.
        /// </summary>
        public override Box3 Collider { get; } = new Box3(Vector3.Zero + (Vector3.UnitX * 0.1f) + (Vector3.UnitZ * 0.1f),
            Vector3.One - (Vector3.UnitX * 0.1f) - (Vector3.UnitZ * 0.1f) - (Vector3.UnitY * 0.86f));

        public override BlockModel MeshingModel { get; } = new CustomModel("./BaseGame/Blocks/Models/RockPile.obj", ["./BaseGame/Blocks/Textures/FlintPile.png"], Vector3.UnitZ, CustomOrCrossBlockAnimation.None);

        public override int GetBreakDurability(Vector3i position, ToolType type) => 1;

        /// <summary>
        /// This reacts only to a BlockDestroyed event from the cell directly below, offset
        /// (0,-1,0). It then breaks itself with no tool and no hardness.
        /// </summary>
        public override void OnNearbyUpdate(Vector3i position, Block trigger, Vector3i triggerOffset, string triggeredEvent)
        {
            if (triggerOffset == -Vector3i.UnitY && triggeredEvent == BaseGameEvents.BlockDestroyed)
            {
                BlockManager.BreakBlock(position, ToolType.None, Hardness.None);
            }
        }
    }
}
