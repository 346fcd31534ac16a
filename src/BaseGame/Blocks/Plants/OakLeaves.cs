/*
 * Defines oak leaves, which on a random tick break themselves unless a connected chain of oak
 * leaves leads to a nearby oak log. The search is a breadth-first flood through the six face
 * neighbours. It reuses two static collections, so no new collections are allocated per tick.
 */
using System;
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine;
using VoxelGame.Engine.Rendering.Model;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.Plants
{
    public class OakLeaves : Block
    {
        public override Identifier Identifier { get; } = BaseContent.OakLeavesBlock;
        public override string DisplayName => "Oak Leaves";

        public override LootTable DefaultLootTable { get; protected set; } = new LootTable()
            .AddEntry(default(Identifier), 1, 1.7f)
            .AddEntry(BaseContent.StickItem, 1, .2f)
            .AddEntry(BaseContent.OakSaplingBlockItem, 1, .1f);

        /// <summary>
        /// Shared by every OakLeaves instance and cleared at the start of each OnRandomTick, so
        /// searches must not run concurrently or nested.
        /// </summary>
        private static readonly Queue<Vector3i> _toCheck = new();
        private static readonly HashSet<Vector3i> _marked = [];

        public override BlockModel MeshingModel { get; } =
            new CustomModel(
                "./Engine/Models/Cube.obj", 
                [
                    "./BaseGame/Blocks/Textures/Leaf.png"
                ], 
                OpenTK.Mathematics.Vector3.UnitZ, 
                CustomOrCrossBlockAnimation.Leaves
            );

        public override MeshModel GeneralModel { get; protected set; } = GLTFLoader.GetOrLoadModel("./Engine/Models/SingleMaterialCube.glb");

        public OakLeaves() { }

        /// <summary>
        /// Axe and knife are both effective, and every tool gets durability 1.
        /// </summary>
        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) => toolType is ToolType.Axe or ToolType.Knife;

        public override int GetBreakDurability(Vector3i position, ToolType type) => 1;

        public override void OnRandomTick(Vector3i position, ulong tick)
        {
            _toCheck.Clear();
            _marked.Clear();
            _toCheck.Enqueue(position);
            // Positions are marked when enqueued rather than when dequeued, so each one enters the
            // queue at most once.
            _marked.Add(position);
            var hasFoundNeighbor = false;

            while (_toCheck.TryDequeue(out var currentPosition))
            {
                var diff = position - currentPosition;
                // Manhattan limit of 5 from the starting leaf: a log at offset (3, 2, 0) is still
                // found, but one at (3, 3, 0) is not. Out-of-range positions are dropped without
                // being expanded.
                if (Math.Abs(diff.X) + Math.Abs(diff.Y) + Math.Abs(diff.Z) > 5) continue;

                // A position that GetBlock cannot resolve, or that holds no block, ends that
                // branch.
                if (!BlockManager.GetBlock(currentPosition, out var currentBlock)) continue;
                if (currentBlock == null) continue;

                if (currentBlock.Identifier == BaseContent.OakWoodLogBlock)
                {
                    hasFoundNeighbor = true;
                    break;
                }
                // Only leaves of this same type carry the search further; any other block stops
                // it.
                if (currentBlock.Identifier != Identifier) continue;

                var up = currentPosition + Vector3i.UnitY;
                var down = currentPosition - Vector3i.UnitY;
                var north = currentPosition + Vector3i.UnitZ;
                var south = currentPosition - Vector3i.UnitZ;
                var east = currentPosition + Vector3i.UnitX;
                var west = currentPosition - Vector3i.UnitX;

                if (!_marked.Contains(up))
                {
                    _toCheck.Enqueue(up);
                    _marked.Add(up);
                }

                if (!_marked.Contains(down))
                {
                    _toCheck.Enqueue(down);
                    _marked.Add(down);
                }

                if (!_marked.Contains(north))
                {
                    _toCheck.Enqueue(north);
                    _marked.Add(north);
                }

                if (!_marked.Contains(south))
                {
                    _toCheck.Enqueue(south);
                    _marked.Add(south);
                }

                if (!_marked.Contains(east))
                {
                    _toCheck.Enqueue(east);
                    _marked.Add(east);
                }

                if (!_marked.Contains(west))
                {
                    _toCheck.Enqueue(west);
                    _marked.Add(west);
                }
            }

            // Nothing reachable was a log, so this leaf breaks itself through BlockManager.
            if (!hasFoundNeighbor)
            {
                BlockManager.BreakBlock(position);
            }
        }
    }
}
