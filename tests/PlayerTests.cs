/*
 * Checks block breaking and loot, placement rules, a multi-cell workbench, raycasts, gravity and
 * collision, and dropped items, each in a new world of seed 99 and size 2 run on the GL thread by
 * Game.Run. Blocks are set with ReplaceBlock at Spot and at cells beside it, high above the
 * terrain. Some tests step the physics engine directly with fixed time steps; others play whole
 * frames through the renderer, with the player registered in the entity manager where the frame
 * must move it. Drops are found within 1 of a cell's centre.
 */
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine.Physics;

namespace VoxelGame.Tests;

/// <summary>
/// A player moving, breaking, collecting and placing in a created world. Each test works
/// in the air above the terrain, so the generated blocks do not matter.
/// </summary>
public class PlayerTests
{
    private static readonly Vector3i Spot = new(20, 160, 20);

    private static World NewWorld() => Game.NewWorld(99, 2);

    private static DroppedItem[] DropsAt(Vector3i cell) => DroppedItem.GetDroppedItemsInRange(cell + new Vector3(0.5f, 0.5f, 0.5f), 1f);


    [Fact]
    public void BreakingABlockDropsItsLootAndNothingWithoutTheRequiredTool()
    {
        Game.Run(() =>
        {
            NewWorld();
            // The player stands far off so it never blocks a cell or sits near a drop.
            var player = new PlayerEntity(new Vector3(50, 170, 50));
            // The three cells are 3 apart, so no cell's radius-1 drop search reaches a neighbour's
            // drop.
            Vector3i grass = Spot, stone = Spot + new Vector3i(3, 0, 0), mined = Spot + new Vector3i(6, 0, 0);
            BlockManager.ReplaceBlock(grass, B(BaseContent.GrassBlock));
            BlockManager.ReplaceBlock(stone, B(BaseContent.StoneBlock));
            BlockManager.ReplaceBlock(mined, B(BaseContent.StoneBlock));

            // Grass broken with no tool drops dirt.
            Assert.True(BlockManager.BreakBlock(grass, ToolType.None, Hardness.None, player));
            Assert.Equal(BaseContent.DirtBlockItem, Assert.Single(DropsAt(grass)).Item.Identifier);

            // Stone broken with no tool is still removed but drops nothing.
            Assert.True(BlockManager.BreakBlock(stone, ToolType.None, Hardness.None, player));
            Assert.Equal(BlockManager.GetDefaultBlock().Identifier, At(stone));
            Assert.Empty(DropsAt(stone));

            // A flint pickaxe gets stone's loot.
            Assert.True(BlockManager.BreakBlock(mined, ToolType.Pickaxe, Hardness.Flint, player));
            Assert.Equal(BaseContent.StoneBlockItem, Assert.Single(DropsAt(mined)).Item.Identifier);

            // The tool picks the loot table: grass blades cut with a knife give fiber.
            Vector3i blades = Spot + new Vector3i(9, 0, 0);
            BlockManager.ReplaceBlock(blades - Vector3i.UnitY, B(BaseContent.GrassBlock));
            BlockManager.ReplaceBlock(blades, B(BaseContent.GrassBladesBlock));
            Assert.True(BlockManager.BreakBlock(blades, ToolType.Knife, Hardness.Copper, player));
            Assert.Equal(BaseContent.FiberItem, Assert.Single(DropsAt(blades)).Item.Identifier);
        });
    }

    [Fact]
    public void PlacingIsRefusedInAnOccupiedCellAndInsideAnEntity()
    {
        Game.Run(() =>
        {
            NewWorld();
            BlockManager.ReplaceBlock(Spot, B(BaseContent.StoneBlock));
            // The player's feet rest on top of the stone, at Spot.Y + 1.
            var player = new PlayerEntity(Spot + new Vector3(0.5f, 1, 0.5f));

            Assert.False(BlockManager.PlaceBlock(Spot, B(BaseContent.DirtBlock), 0, player));
            Assert.Equal(BaseContent.StoneBlock, At(Spot));

            // The player is 1.65 tall: its feet cell and the one above are taken, the next is free.
            Assert.False(BlockManager.PlaceBlock(Spot + Vector3i.UnitY, B(BaseContent.DirtBlock), 0, player));
            Assert.False(BlockManager.PlaceBlock(Spot + new Vector3i(0, 2, 0), B(BaseContent.DirtBlock), 0, player));
            // With feet at y 161 the body reaches 162.65, overlapping cells 161 and 162; the cell
            // at 163 is free.
            Assert.True(BlockManager.PlaceBlock(Spot + new Vector3i(0, 3, 0), B(BaseContent.DirtBlock), 0, player));
            Assert.Equal(BaseContent.DirtBlock, At(Spot + new Vector3i(0, 3, 0)));

            // A block the player can walk through may go where the player stands.
            Assert.True(BlockManager.PlaceBlock(Spot + Vector3i.UnitY, B(BaseContent.GrassBladesBlock), 0, player));
        });
    }

    [Fact]
    public void AMultiCellConstructFillsAndFreesItsCells()
    {
        Game.Run(() =>
        {
            NewWorld();
            var player = new PlayerEntity(new Vector3(50, 170, 50));
            var bench = (IBlockConstruct)B(BaseContent.BasicWorkBenchBlock);
            Vector3i[] cells = bench.GetUsedPositions(Spot, 1);
            // Rotation 1 puts the workbench's second cell one step in +Z.
            Assert.Equal([Spot, Spot + Vector3i.UnitZ], cells);

            Assert.True(BlockManager.PlaceBlock(Spot, (Block)bench, 1, player));
            Assert.Equal(BaseContent.BasicWorkBenchBlock, At(cells[0]));
            // The second cell holds a filler block, and another block cannot be placed over it.
            Assert.Equal(ConstructFillerBlock.FillerIdentifier, At(cells[1]));
            Assert.False(BlockManager.PlaceBlock(cells[1], B(BaseContent.DirtBlock), 0, player));

            // Breaking the second cell breaks the workbench, which drops itself once.
            Assert.True(BlockManager.BreakBlock(cells[1], ToolType.Axe, Hardness.Flint, player));
            Assert.Equal(BlockManager.GetDefaultBlock().Identifier, At(cells[0]));
            Assert.Equal(BlockManager.GetDefaultBlock().Identifier, At(cells[1]));
            // The search centre lies on the face between the two cells and radius 2 covers both,
            // so Single shows one drop in total.
            DroppedItem drop = Assert.Single(DroppedItem.GetDroppedItemsInRange(Spot + new Vector3(0.5f, 0.5f, 1), 2f));
            Assert.Equal((BaseContent.BasicWorkBenchBlockItem, 1), (drop.Item.Identifier, drop.Count));

            // Once its drop is picked up, the freed cells take the workbench again.
            DroppedItem.PickupItems([drop]);
            Assert.True(BlockManager.PlaceBlock(Spot, (Block)bench, 1, player));
        });
    }

    [Fact]
    public void ARaycastHitsTheFirstCollidableBlockWithTheFaceNormal()
    {
        Game.Run(() =>
        {
            World world = NewWorld();
            BlockManager.ReplaceBlock(Spot, B(BaseContent.GrassBladesBlock));
            BlockManager.ReplaceBlock(Spot + new Vector3i(2, 0, 0), B(BaseContent.StoneBlock));
            // The ray starts two cells before Spot in -X, at the centre of its height and depth.
            Vector3 origin = Spot + new Vector3(-2, 0.5f, 0.5f);

            // With this interaction the ray passes the grass blades and hits the stone; the
            // normal, -X, is the face it enters.
            Assert.True(world.PhysicsEngine!.Raycast(origin, Vector3.UnitX, 6, PhysicsInteraction.InteractableCollidable, out BlockRayHit hit));
            Assert.Equal((Spot + new Vector3i(2, 0, 0), -Vector3i.UnitX), (hit.BlockPosition, hit.Normal));

            // Any interaction stops at the grass blades in front of the stone.
            Assert.True(world.PhysicsEngine.Raycast(origin, Vector3.UnitX, 6, PhysicsInteraction.None, out hit));
            Assert.Equal((Spot, -Vector3i.UnitX), (hit.BlockPosition, hit.Normal));

            // Cast straight down from 3 above the stone, the ray hits its top face, normal +Y.
            Assert.True(world.PhysicsEngine.Raycast(Spot + new Vector3(2.5f, 3, 0.5f), -Vector3.UnitY, 6, PhysicsInteraction.None, out hit));
            Assert.Equal((Spot + new Vector3i(2, 0, 0), Vector3i.UnitY), (hit.BlockPosition, hit.Normal));

            // From x 18 the stone's face at x 22 is 4 away, beyond the limit of 3, so there is no
            // hit.
            Assert.False(world.PhysicsEngine.Raycast(origin, Vector3.UnitX, 3, PhysicsInteraction.InteractableCollidable, out _));
        });
    }

    [Fact]
    public void AnEntityUnderGravityLandsOnABlockAndStops()
    {
        Game.Run(() =>
        {
            World world = NewWorld();
            BlockManager.ReplaceBlock(Spot, B(BaseContent.StoneBlock));
            // A stone one cell over and one up stands as a wall beside the player's landing spot.
            BlockManager.ReplaceBlock(Spot + new Vector3i(1, 1, 0), B(BaseContent.StoneBlock));
            var player = new PlayerEntity(Spot + new Vector3(0.5f, 4, 0.5f));
            // A hundred steps of 0.02 s are 2 s of falling from 4 above Spot, enough to land on
            // the stone.
            for (int i = 0; i < 100; i++) world.PhysicsEngine!.Update(0.02);
            Assert.Equal(Spot.Y + 1, player.Position.Y, 3);
            Assert.Equal(0, player.Velocity.Y);

            // Walking into the wall beside it stops at the wall's face.
            player.Velocity.X = 4;
            for (int i = 0; i < 20; i++) world.PhysicsEngine!.Update(0.02);
            // With Position at the body's centre this leaves 0.3125 between it and the wall's face
            // at x 21.
            Assert.Equal(Spot.X + 1 - 0.3125f, player.Position.X, 3);

            // A jump reaches its height (8.75^2 / 2g) even in one long frame.
            player.Velocity = new Vector3(0, 8.75f, 0);
            // One step of 8.75/28 = 0.3125 s is the time to the top with g = 28; the height
            // reached is 8.75²/56 ≈ 1.367.
            world.PhysicsEngine!.Update(8.75 / 28);
            Assert.Equal(Spot.Y + 1 + 8.75f * 8.75f / 56, player.Position.Y, 3);
        });
    }

    [Fact]
    public void ASlowFrameStopsSlidingInsteadOfThrowingBack()
    {
        Game.Run(() =>
        {
            NewWorld();
            for (int x = 0; x < 4; x++) BlockManager.ReplaceBlock(Spot + new Vector3i(x, 0, 0), B(BaseContent.StoneBlock));
            // The player walks +X along four stones while the item, 3 cells ahead, slides -X
            // toward it.
            var player = new PlayerEntity(Spot + new Vector3(0.5f, 1, 0.5f)) { Velocity = new Vector3(4, 0, 0) };
            Engine.Entities.EntityManager.RegisterEntity(player);
            DroppedItem item = DroppedItem.CreateNew(I(BaseContent.DirtBlockItem), 1, Spot + new Vector3(3.5f, 1, 0.5f), new Vector3(-4, 0, 0));

            // After one slow 0.5 s frame neither velocity may flip sign or grow beyond its start.
            Game.Frames(1, 0.5);
            Assert.InRange(player.Velocity.X, 0, 4);
            Assert.InRange(item.Velocity.X, -4, 0);
        });
    }

    [Fact]
    public void DroppedItemsFallMergeAndArePickedUpIntoStacksBeforeEmptySlots()
    {
        Game.Run(() =>
        {
            NewWorld();
            BlockManager.ReplaceBlock(Spot, B(BaseContent.StoneBlock));
            BlockManager.ReplaceBlock(Spot + new Vector3i(5, 0, 0), B(BaseContent.StoneBlock));
            Item dirt = I(BaseContent.DirtBlockItem);
            DroppedItem.CreateNew(dirt, 2, Spot + new Vector3(5.5f, 3, 0.5f), Vector3.Zero);
            DroppedItem.CreateNew(dirt, 3, Spot + new Vector3(5.5f, 3, 0.5f), Vector3.Zero);
            // Twenty-five frames of 0.1 s let both stacks fall onto the stone and merge into one
            // stack of 5.
            Game.Frames(25, 0.1);
            DroppedItem merged = Assert.Single(DroppedItem.GetDroppedItemsInRange(Spot + new Vector3(5.5f, 1, 0.5f), 1f));
            Assert.Equal(5, merged.Count);

            var player = new PlayerEntity(Spot + new Vector3(0.5f, 1, 0.5f));
            Engine.Entities.EntityManager.RegisterEntity(player);
            player.Inventory.SetSlot(4, dirt, 98);
            // The merged stack is moved onto the registered player so the next frame picks it up.
            merged.Position = player.Position;
            Game.Frames(1);

            // Of the 5, 2 fill slot 4 from 98 to 100 and the other 3 go to the first empty slot,
            // 0; no drops remain.
            Assert.Equal((dirt, 100), (player.Inventory.GetSlot(4).Item, player.Inventory.GetSlot(4).ItemCount));
            Assert.Equal((dirt, 3), (player.Inventory.GetSlot(0).Item, player.Inventory.GetSlot(0).ItemCount));
            Assert.Equal(0, DroppedItem.GetDroppedItemCount());
        });
    }
}
