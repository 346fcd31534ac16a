using OpenTK.Mathematics;
using System;
using VoxelGame.BaseGame;
using VoxelGame.Engine.Blocks;

namespace VoxelGame.Engine.Chunks.Generation
{
    /// <summary>
    /// Turns the candidate tree sites gathered by TerrainGenerator into oak trees, each grown by
    /// TreeGenerator.
    /// </summary>
    public class StructureGenerator
    {
        private Random _random;
        private TerrainGenerator _terrainGenerator;

        public StructureGenerator(TerrainGenerator terrain, int seed)
        {
            _random = new Random(seed);

            _terrainGenerator = terrain;
        }

        public void Generate()
        {
            Block oakLogBlock = BlockManager.GetBlockByIdentifier(BaseContent.OakWoodLogBlock);
            Block oakLeavesBlock = BlockManager.GetBlockByIdentifier(BaseContent.OakLeavesBlock);

            for (int i = 0; i < _terrainGenerator.PotentialTrees.Count; i++)
            {
                // Only about 1.25% of candidate sites get a tree; all the others are skipped.
                if (_random.NextDouble() > 0.0125)
                    continue;

                var (position, height) = _terrainGenerator.PotentialTrees[i];

                TreeGenerator.GenerateTree(position, oakLogBlock, oakLeavesBlock, height, _random);
            }
        }
    }

    /// <summary>
    /// Grows one oak tree: a trunk, random side branches and leaf clusters, drawn from the given
    /// random so the same seed grows the same tree.
    /// </summary>
    public class TreeGenerator
    {
        private World _world;
        private Random _random;

        private Vector3i[] _previousBranchDirections = new Vector3i[] { Vector3i.Zero, Vector3i.Zero, Vector3i.Zero, Vector3i.Zero };
        private int _previousDirectionIndex = 0;

        private TreeGenerator(Random random)
        {
            _world = World.Instance;
            _random = random;
        }

        /// <summary>
        /// Grows a tree with its lowest log at position; height is the open column above it.
        /// </summary>
        public static void GenerateTree(Vector3i position, Block oakLogBlock, Block oakLeavesBlock, int height, Random random)
        {
            new TreeGenerator(random).Generate(position, oakLogBlock, oakLeavesBlock, height);
        }

        private void Generate(Vector3i position, Block oakLogBlock, Block oakLeavesBlock, int height)
        {
            // Random.Next(0, height) returns 0 to height-1, and the clamp raises it to at
            // least 4. For example, height 10 gives a trunk of 4 to 9 blocks.
            int actualHeight = MathHelper.Clamp(_random.Next(0, height), 4, height);

            for (int j = 0; j < actualHeight; j++)
            {
                // A branch is tried at every trunk block, and j sets how long it can be. The
                // log is placed after the branch.
                GenerateBranch(oakLogBlock, oakLeavesBlock, position + (Vector3i.UnitY * j),
                    j, actualHeight);
                _world.UpdateBlock(position + (Vector3i.UnitY * j), oakLogBlock);
            }

            // Generate leaves around the top of the tree.
            GenerateLeavesNearBlock(oakLeavesBlock, position + (Vector3i.UnitY * (actualHeight > 5 ? actualHeight - 2 : actualHeight - 1)),
                1, MathHelper.Max(2, MathHelper.Min(actualHeight - 1, 5)));
        }

        /// <summary>
        /// Branches recurse. The bias is multiplied by 0.3 at each level, so the chance to start
        /// one is 0.6, then 0.18, then 0.054.
        /// </summary>
        private void GenerateBranch(Block wood, Block leaves, Vector3i currentBranchPosition, int currentHeight, int maxHeight,
            Vector3i? previousDirection = null, float branchingBias = 1.0f)
        {
            if ((_random.NextDouble() > 0.6 * branchingBias))
                return;

            int branchLength = GetBranchLength(currentHeight, maxHeight);
            if (branchLength == 0)
                return;

            Vector3i direction = GetBranchDirection(previousDirection);

            for (int i = 0; i < branchLength; i++)
            {
                // The chance of a sub-branch grows by 0.1 per step. It is 0 at the first block, so
                // sub-branches only split off further out.
                if ((_random.NextDouble() < 0.1 * i))
                    GenerateBranch(wood, leaves, currentBranchPosition, i, branchLength, direction, branchingBias * 0.3f);

                currentBranchPosition += direction;

                _world.UpdateBlock(currentBranchPosition, wood);

                // Leaf size follows i/branchLength, so clusters grow toward the tip. The density
                // is kept between 2 and 4.
                GenerateLeavesNearBlock(leaves, currentBranchPosition, i / (float)branchLength,
                    MathHelper.Max(2, MathHelper.Min(branchLength / 2, 4)));

                // After each step there is an 80% chance the branch climbs one block, so branches
                // slope upward.
                if ((_random.NextDouble() > 0.2))
                {
                    currentBranchPosition += Vector3i.UnitY;
                }
            }
        }

        /// <summary>
        /// Gets the branch length based on the percentage of the current height progression.
        /// If the height is lower than 60%, the length percentage is higher than the height percentage,
        /// else if the height is higher than 60%, the length percentage arcs down to 0 over the rest of the height.
        /// </summary>
        private int GetBranchLength(int currentHeight, int maxHeight)
        {
            // Worked example: with maxHeight 10 at 0.6, (10/1.75)*0.6*1.667 is about 5.7, so
            // minLength is 5. At height 3, minLength is 2.
            float percentage = currentHeight / (float)maxHeight;
            int minLength;
            if (percentage < 0.6f)
                minLength = (int)((maxHeight / 1.75f) * percentage * (1.6666666666f));
            else
                minLength = (int)((maxHeight / 1.75f) * (1 - percentage) * (3.333333333f));

            // The upper bound is exclusive, so the result is always below minLength. With
            // minLength 2 the result is 0 or 1, so no branch is made.
            int length = _random.Next(minLength);

            // Too small of a branching to be worth generating a branch (3)
            if (length < 3)
                return 0;

            return length;
        }

        private void GenerateLeavesNearBlock(Block leaves, Vector3i position, float currentPercentage, float density)
        {
            // Jitters the progress by up to ±5%, so neighbouring clusters differ slightly in size.
            currentPercentage = currentPercentage * (1 + (((float)_random.NextDouble() - 0.5f) * 0.1f));

            // The radius is 0 at 15% progress and reaches density at 100%. For example, density 4
            // at 0.5 gives 4*0.35/0.85 = 1.65, which becomes 1.
            int length = (int)(density * ((currentPercentage - 0.15f) * (1 / 0.85f)));
            if (length <= 0)
                return;
            for (int i = -length; i <= length; i++)
            {
                // The cluster reaches only half the radius downward, so leaves sit mostly above
                // the block.
                for (int j = -length / 2; j <= length; j++)
                {
                    for (int k = -length; k <= length; k++)
                    {
                        Vector3i current = position + new Vector3i(i, j, k);

                        // Compare the squared distances to eliminate the square root call.
                        float distanceSquared = Vector3.DistanceSquared((Vector3)current, (Vector3)position);
                        // Keeps only cells within density/sqrt(1.5) of the centre, which rounds
                        // the cube into a ball.
                        if (distanceSquared * 1.5f > density * density)
                            continue;

                        // To add a little bit more imperfection to the leaves, we can reject some blocks based on the distance to the parent
                        // If this becomes a performance issue, we can remove the rejection
                        if ((_random.NextDouble() < 0.02 * distanceSquared))
                            continue;

                        // Leaves go through UpdateBlockIfClear rather than UpdateBlock, unlike
                        // logs.
                        _world.UpdateBlockIfClear(current, leaves);
                    }
                }
            }
        }

        /// <summary>
        /// A root branch picks a horizontal direction: 40% along ±X, 40% along ±Z, and 20% any
        /// non-zero X/Z pair, including diagonals. A sub-branch keeps one axis of its parent and
        /// randomises the other, so it never gets a zero vector.
        /// </summary>
        private Vector3i GetBranchDirection(Vector3i? previousDirection)
        {
            Vector3i direction = Vector3i.Zero;
            if (previousDirection == null)
            {
                double random = _random.NextDouble();
                if (random < 0.4)
                {
                    direction = new Vector3i(GetNonZeroRandom(), 0, 0);
                }
                else if (random < 0.8)
                {
                    direction = new Vector3i(0, 0, GetNonZeroRandom());
                }
                else
                {
                    do
                    {
                        direction = new Vector3i(_random.Next(-1, 2), 0, _random.Next(-1, 2));
                    } while (direction == Vector3i.Zero);
                }
            }
            else
            {
                if (previousDirection.Value.X != 0 && previousDirection.Value.Z != 0)
                {
                    if (_random.NextDouble() < 0.5d)
                        direction = new Vector3i(previousDirection.Value.X, 0, GetNonZeroRandom());
                    else
                        direction = new Vector3i(GetNonZeroRandom(), 0, previousDirection.Value.Z);
                }
                else if (previousDirection.Value.X != 0)
                {
                    direction = new Vector3i(previousDirection.Value.X, 0, GetNonZeroRandom());
                }
                else
                {
                    direction = new Vector3i(GetNonZeroRandom(), 0, previousDirection.Value.Z);
                }
            }

            // Only root branches are recorded. The last four directions are kept in a ring buffer.
            if (previousDirection == null)
            {
                // Make sure the two directions aren't the same
                for (int i = 0; i < _previousBranchDirections.Length; i++)
                {
                    if (_previousBranchDirections[i] == direction)
                        return GetBranchDirection(previousDirection);
                }

                _previousBranchDirections[_previousDirectionIndex] = direction;
                _previousDirectionIndex++;
                if (_previousDirectionIndex >= _previousBranchDirections.Length)
                    _previousDirectionIndex = 0;
            }
            return direction;
        }

        /// <summary>
        /// Retries until non-zero. With the default range of -1 to 1 it returns -1 or 1.
        /// </summary>
        private int GetNonZeroRandom(int min = -1, int max = 2)
        {
            int random;
            do
            {
                random = _random.Next(min, max);
            } while (random == 0);

            return random;
        }
    }
}
