/*
 * The empty block: it has no physics interaction, drops nothing and leaves its meshing model null,
 * so the solid-cover checks in Dirt and Grass never treat it as covering them.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.BasicTerrain
{
    public class Air : Block
    {
        public override Engine.Identifier Identifier { get; } = new Engine.Identifier("Engine", "Air");
        public override string DisplayName => "Air";

        public override PhysicsInteraction PhysicsInteraction => PhysicsInteraction.None;
        public override LootTable DefaultLootTable => new LootTable();

        public override BlockModel MeshingModel { get; }
    }
}
