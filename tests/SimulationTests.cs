namespace VoxelGame.Tests;

/// <summary>
/// Blocks that change by themselves on random ticks or when the block below goes. The
/// scenes are built in the air above the terrain, so the generated blocks do not matter.
/// </summary>
public class SimulationTests
{
    private static readonly Vector3i Spot = new(20, 160, 20);

    private static World NewWorld() => Game.NewWorld(77, 2);


    /// <summary>A random tick of one cell, the call Chunk.Tick makes for each cell it picks.</summary>
    private static void RandomTick(Vector3i cell, ulong tick)
    {
        World.Instance!.GetBlock(cell, out Block? block);
        block!.OnRandomTick(cell, tick);
    }

    [Fact]
    public void DirtBesideGrassBecomesGrassUnlessCoveredAndCoveredGrassBecomesDirt()
    {
        Game.Run(() =>
        {
            NewWorld();
            for (int x = -1; x <= 1; x++)
            for (int z = -1; z <= 1; z++)
                BlockManager.ReplaceBlock(Spot + new Vector3i(x, 0, z), B(BaseContent.GrassBlock));
            BlockManager.ReplaceBlock(Spot, B(BaseContent.DirtBlock));
            Vector3i above = Spot + Vector3i.UnitY;

            // Covered by stone, the dirt stays dirt on the same ticks that turn it once uncovered.
            Assert.True(BlockManager.PlaceBlock(above, B(BaseContent.StoneBlock)));
            for (ulong tick = 0; tick < 20; tick++) RandomTick(Spot, tick);
            Assert.Equal(BaseContent.DirtBlock, At(Spot));

            Assert.True(BlockManager.BreakBlock(above));
            for (ulong tick = 0; tick < 20 && At(Spot) == BaseContent.DirtBlock; tick++) RandomTick(Spot, tick);
            Assert.Equal(BaseContent.GrassBlock, At(Spot));

            // A solid block placed on grass turns it to dirt at once; a plant does not.
            Assert.True(BlockManager.PlaceBlock(above + Vector3i.UnitX, B(BaseContent.DandelionBlock)));
            Assert.Equal(BaseContent.GrassBlock, At(Spot + Vector3i.UnitX));
            Assert.True(BlockManager.PlaceBlock(above, B(BaseContent.StoneBlock)));
            Assert.Equal(BaseContent.DirtBlock, At(Spot));

            // Grass found under a solid block by a random tick turns to dirt too.
            World.Instance!.UpdateBlock(Spot, B(BaseContent.GrassBlock));
            RandomTick(Spot, 0);
            Assert.Equal(BaseContent.DirtBlock, At(Spot));
        });
    }

    [Fact]
    public void ASaplingWithRoomGrowsATreeAndOneWithoutRoomWaits()
    {
        Game.Run(() =>
        {
            NewWorld();
            Vector3i open = Spot + Vector3i.UnitY, roofed = open + new Vector3i(20, 0, 0);
            foreach (Vector3i sapling in new[] { open, roofed })
            {
                BlockManager.ReplaceBlock(sapling - Vector3i.UnitY, B(BaseContent.GrassBlock));
                Assert.True(BlockManager.PlaceBlock(sapling, B(BaseContent.OakSaplingBlock)));
            }
            // Four open blocks above are not enough room.
            BlockManager.ReplaceBlock(roofed + new Vector3i(0, 5, 0), B(BaseContent.StoneBlock));

            RandomTick(open, 3);
            RandomTick(roofed, 3);

            // The trunk starts where the sapling was and is at least four logs tall, with leaves.
            for (int y = 0; y < 4; y++) Assert.Equal(BaseContent.OakWoodLogBlock, At(open + new Vector3i(0, y, 0)));
            Assert.NotEmpty(World.Instance!.GetBlocksAroundPoint(open + new Vector3i(0, 8, 0), 8,
                new World.BlockSearchParameters { BlockID = BaseContent.OakLeavesBlock }));

            Assert.Equal(BaseContent.OakSaplingBlock, At(roofed));
            Assert.Empty(World.Instance.GetBlocksAroundPoint(roofed + new Vector3i(0, 3, 0), 4,
                new World.BlockSearchParameters { BlockID = BaseContent.OakWoodLogBlock }));
        });
    }

    [Fact]
    public void PlantsAndFlintPilesBreakWithTheBlockBelow()
    {
        Game.Run(() =>
        {
            NewWorld();
            Vector3i dandelion = Spot + Vector3i.UnitY, flint = dandelion + new Vector3i(4, 0, 0);
            BlockManager.ReplaceBlock(dandelion - Vector3i.UnitY, B(BaseContent.GrassBlock));
            BlockManager.ReplaceBlock(flint - Vector3i.UnitY, B(BaseContent.StoneBlock));
            Assert.True(BlockManager.PlaceBlock(dandelion, B(BaseContent.DandelionBlock)));
            Assert.True(BlockManager.PlaceBlock(flint, B(BaseContent.FlintPileBlock)));

            Assert.True(BlockManager.BreakBlock(dandelion - Vector3i.UnitY));
            Assert.True(BlockManager.BreakBlock(flint - Vector3i.UnitY));

            Identifier air = BlockManager.GetDefaultBlock().Identifier;
            Assert.Equal(air, At(dandelion));
            Assert.Equal(air, At(flint));
            // They break as blocks do, dropping their loot.
            Assert.Contains(DroppedItem.GetDroppedItemsInRange(dandelion + new Vector3(0.5f, 0.5f, 0.5f), 1f), d => d.Item.Identifier == BaseContent.DandelionBlockItem);
            Assert.Contains(DroppedItem.GetDroppedItemsInRange(flint + new Vector3(0.5f, 0.5f, 0.5f), 1f), d => d.Item.Identifier == BaseContent.FlintItem);
        });
    }

    [Fact]
    public void LeavesMoreThanFiveBlocksFromALogDecay()
    {
        Game.Run(() =>
        {
            World world = NewWorld();
            // A row of leaves from a log: the fifth leaf is within reach of it, the sixth is not.
            BlockManager.ReplaceBlock(Spot, B(BaseContent.OakWoodLogBlock));
            for (int x = 1; x <= 6; x++) BlockManager.ReplaceBlock(Spot + new Vector3i(x, 0, 0), B(BaseContent.OakLeavesBlock));

            RandomTick(Spot + new Vector3i(5, 0, 0), 0);
            RandomTick(Spot + new Vector3i(6, 0, 0), 0);
            Assert.Equal(BaseContent.OakLeavesBlock, At(Spot + new Vector3i(5, 0, 0)));
            Assert.Equal(BlockManager.GetDefaultBlock().Identifier, At(Spot + new Vector3i(6, 0, 0)));

            // Through the world's own tick: a chunk full of leaves with no log loses the few
            // cells its random ticks pick.
            Chunk chunk = world.GetChunk(new Vector3i(1, 5, 1));
            for (int i = 0; i < Chunk.CHUNK_SIZE_3; i++) world.UpdateBlock(chunk.IndexToWorld(i), B(BaseContent.OakLeavesBlock));
            chunk.Tick(0);
            int decayed = chunk.Data.Count(b => b.Identifier != BaseContent.OakLeavesBlock);
            Assert.InRange(decayed, 1, 3);
        });
    }
}
