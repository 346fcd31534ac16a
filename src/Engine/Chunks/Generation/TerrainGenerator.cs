/*
 * Builds the whole world's starting terrain from seeded noise in two passes and collects open
 * columns above grass where trees may grow. The first pass gives each column a height from layered
 * 2D simplex noise. It then adds a 3D-noise offset for each cell and stores, for each cell, how
 * many solid cells lie in an unbroken run from the nearest open cell above down to it. The second
 * pass walks each column bottom-up, turns those depths into air, grass, dirt or stone, rolls
 * plants on top of grass and writes blocks straight into chunk data. PotentialTrees is filled
 * during that pass and later read by StructureGenerator, so Generate must run first.
 */
using OpenTK.Mathematics;
using System;
using System.Collections.Generic;
using VoxelGame.BaseGame;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Chunks.Generation.Noise;

namespace VoxelGame.Engine.Chunks.Generation
{
    public class TerrainGenerator
    {
        private World _world;
        private OpenSimplexNoise _simplexNoise;

        private Random _random;

        /// <summary>
        /// A cell counts as solid when column height minus its Y plus the offset exceeds this; e.g.
        /// height 40 with zero offset keeps Y 39 solid (1 &gt; 0.8) and leaves Y 40 open.
        /// </summary>
        const float BLOCK_THRESHOLD = 0.8f;

        /// <summary>
        /// Consists of a position vector 3 and the current amount of potential tree block columns.
        /// </summary>
        public List<(Vector3i, int)> PotentialTrees = new();

        public TerrainGenerator(int seed)
        {
            _world = World.Instance;

            // One seed gives one world: it feeds both the noise and the plant rolls.
            _simplexNoise = new(seed);
            _random = new(seed);
        }

        public void Generate()
        {
            // Depths are indexed with X varying fastest, then Y, then Z; the second pass reads
            // them back with the same formula.
            Span<ushort> depthMapStorage = new ushort[_world.Size.X * _world.Size.Y * _world.Size.Z * Chunk.CHUNK_SIZE_3];

            // First local Y scope to Y chunk level to keep fast memory access locality when filling out.
            for (int i = 0; i < _world.Size.X * Chunk.CHUNK_SIZE; i++)
            {
                for (int k = 0; k < _world.Size.Z * Chunk.CHUNK_SIZE; k++)
                {
                    // The 2D height is lifted by 32 cells before comparing against Y.
                    double signedHeight = GetValue(i, k) + 32;
                    ushort depth = 0;
                    // Scanning top-down lets depth count consecutive solid cells below an open
                    // one; any open cell resets it, so the next solid cell beneath starts again at
                    // depth 1 and becomes a new surface.
                    for (int j = _world.Size.Y * Chunk.CHUNK_SIZE - 1; j >= 0; j--)
                    {
                        // The warped offset is scaled to a quarter so it perturbs the surface
                        // rather than replacing it.
                        double densityOffset = GetValueOffset(i, j, k) * 0.25d;

                        if (signedHeight - j + densityOffset > BLOCK_THRESHOLD)
                        {
                            depth++;
                        }
                        else
                        {
                            depth = 0;
                        }
                        depthMapStorage[i +
                            j * _world.Size.X * Chunk.CHUNK_SIZE +
                            k * _world.Size.X * Chunk.CHUNK_SIZE * _world.Size.Y * Chunk.CHUNK_SIZE] = depth;
                    }
                }
            }

            Block airBlock = BlockManager.GetDefaultBlock();
            Block grassBlock = BlockManager.GetBlockByIdentifier(BaseContent.GrassBlock);
            Block dirtBlock = BlockManager.GetBlockByIdentifier(BaseContent.DirtBlock);
            Block stoneBlock = BlockManager.GetBlockByIdentifier(BaseContent.StoneBlock);
            Block grassBlades = BlockManager.GetBlockByIdentifier(BaseContent.GrassBladesBlock);
            Block dandelion = BlockManager.GetBlockByIdentifier(BaseContent.DandelionBlock);

            Chunk chunk = null;
            for (int i = 0; i < _world.Size.X * Chunk.CHUNK_SIZE; i++)
            {
                for (int k = 0; k < _world.Size.Z * Chunk.CHUNK_SIZE; k++)
                {
                    // Starting as stone means an open lowest cell becomes plain air instead of
                    // getting a plant roll.
                    Block replacement = stoneBlock;
                    int treeHeight = -1; // -1 := no trees exist.
                    for (int j = 0; j < _world.Size.Y * Chunk.CHUNK_SIZE; j++)
                    {
                        Vector3i chunkPosition = new Vector3i(i, j, k) / Chunk.CHUNK_SIZE;
                        Vector3i localPosition = new Vector3i(i % Chunk.CHUNK_SIZE, j % Chunk.CHUNK_SIZE, k % Chunk.CHUNK_SIZE);

                        // The chunk is cached across the column so it is only looked up again when
                        // crossing a chunk boundary. Data is written directly below, so the chunk is
                        // marked for meshing here.
                        if (chunk == null || chunk.Position != chunkPosition)
                        {
                            chunk = _world.GetChunk(chunkPosition);
                            chunk.IsDirty = true;
                        }

                        ushort depth = depthMapStorage[i +
                            j * _world.Size.X * Chunk.CHUNK_SIZE +
                            k * _world.Size.X * Chunk.CHUNK_SIZE * _world.Size.Y * Chunk.CHUNK_SIZE];
                        // An open cell directly above grass gets a plant roll of 70% air, 26%
                        // grass blades and 4% dandelion; only air there starts a tree count.
                        if (depth == 0)
                        {
                            if (replacement == grassBlock)
                            {
                                double lot = _random.NextDouble();
                                if (lot < 0.7)
                                    replacement = airBlock;
                                else if (lot < 0.96)
                                    replacement = grassBlades;
                                else
                                    replacement = dandelion;

                                if (replacement == airBlock)
                                    treeHeight = 0;
                            }
                            else
                            {
                                replacement = airBlock;
                            }
                        }
                        else if (depth == 1)
                        {
                            // The top solid cell of a run is grass, the next three are dirt and
                            // anything deeper is stone.
                            replacement = grassBlock;
                        }
                        else if (depth <= 4)
                        {
                            replacement = dirtBlock;
                        }
                        else if (depth > 4)
                        {
                            replacement = stoneBlock;
                        }

                        // treeHeight is set to 0 on the first air cell above grass and raised to 1
                        // on that same cell, so it counts air cells upward and stops growing at
                        // 18.
                        if (treeHeight >= 0 && treeHeight < 18 && replacement == airBlock)
                        {
                            // Another case of air block - Increment the tree height.
                            treeHeight++;
                        }
                        else
                        {
                            if (treeHeight >= 4)
                            {
                                // At the cell that ends the run, j - treeHeight is the first air
                                // cell above the grass; e.g. grass at Y 39 with air from Y 40 to
                                // 47 ends at Y 48 with height 8, giving Y 40. Runs shorter than 4
                                // are dropped.
                                PotentialTrees.Add((new Vector3i(i, j - treeHeight, k), treeHeight));
                            }
                            treeHeight = -1;
                        }

                        // Chunk data is laid out with X fastest, then Z, then Y, unlike the depth
                        // map.
                        chunk.Data[localPosition.X +
                            localPosition.Z * Chunk.CHUNK_SIZE +
                            localPosition.Y * Chunk.CHUNK_SIZE_2] = replacement;
                    }

                    // A column still open at the world's top is kept the same way.
                    if (treeHeight >= 4)
                    {
                        PotentialTrees.Add((new Vector3i(i, _world.Size.Y * Chunk.CHUNK_SIZE - treeHeight, k), treeHeight));
                    }
                }
            }
        }

        private double GetNoise(double x, double z,
            double scale, double amplitude,
            double exponential, double exponentialDownscale)
        {
            // Simplex output in about -1..1 is mapped to 0..1 before scaling. For the primary
            // octave a raw 0 gives 1.5, then 1.5 + 1.5·3·1.5·3/5 = 5.55, so high values grow
            // quadratically into peaks.
            double value = ((_simplexNoise.Evaluate(x * scale, z * scale) + 1) / 2f);
            value *= amplitude;
            value += value * exponential * value * exponential / exponentialDownscale;
            return value;
        }

        private double GetValue(double x, double z)
        {
            // Three octaves of rising frequency are summed with halving weights.
            double primary = GetNoise(x, z, 0.02d, 3d, 3, 5);
            double secondary = GetNoise(x, z, 0.035d, 4, 1.25d, 2);
            double tertiary = GetNoise(x, z, 0.12, 3, 1, 1);
            double extreme = 0;

            return primary
                   + (secondary * 0.5d)
                   + (tertiary * 0.25d)
                   + (extreme * 0.125);
        }

        private double GetValueOffset(double x, double y, double z)
        {
            // This 3D noise, up to ±30, shifts the 2D sample point along Z when negative or along
            // X when positive. The offset therefore changes with Y, which can leave open cells
            // beneath solid ones.
            double d = _simplexNoise.Evaluate(x * 0.05, y * 0.05d, z * 0.05d) * 30;
            if (d < 0)
            {
                z -= d;
            }
            else
            {
                x += d;
            }

            return GetValue(x, z);
        }
    }
}
