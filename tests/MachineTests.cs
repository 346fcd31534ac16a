/*
 * Checks the crude furnace, the grinder and the mechanical power network by playing whole frames
 * through the renderer until the world's tick counter has moved on, then reading block entity
 * state. Each world is a one-chunk world named "Machine World", so Game.NewWorld saves it as
 * Machine_World, the file Reload reads back after saving and exiting. One test swaps a wind mill
 * for a producer it defines itself, added to and removed from the static MechanicalEnergySystem.
 * Each test unloads its world when it is done.
 */
using VoxelGame.BaseGame.Blocks;
using VoxelGame.BaseGame.Blocks.Mechanical;
using VoxelGame.BaseGame.Blocks.Misc;

namespace VoxelGame.Tests;

public class MachineTests
{
    /// <summary>Plays frames until the world has run about this many ticks, with the UI hidden
    /// (F1), since the tests have no ImGui context for the menus' hover checks.</summary>
    private static void Ticks(int count)
    {
        UIManager.UIShown = false;
        // Ticks are counted from the current tick, so the helper works at any point in a world's
        // life.
        ulong end = World.Instance!.CurrentTick + (ulong)count;
        // The length asked for a frame is the ticks still owed times 0.02 s, capped at 1 s; as end
        // nears, frames shrink to what remains. The loop stops once CurrentTick reaches or passes
        // end, so the count can be slightly exceeded.
        while (World.Instance.CurrentTick < end)
            Game.Frames(1, System.Math.Min(1.0, (end - World.Instance.CurrentTick) * 0.02));
    }

    /// <summary>Saves and exits the world the way the pause menu does.</summary>
    private static void Unload(World world)
    {
        UIManager.UIShown = false;
        // The world is saved while the UI is hidden, and one more frame is played before the UI is
        // shown again.
        world.SaveAndExit();
        Game.Frames(1);
        UIManager.UIShown = true;
    }

    /// <summary>Saves and exits, then loads the save the way the world list does.</summary>
    private static World Reload(World world)
    {
        Unload(world);
        using BinaryReader reader = new(File.OpenRead("./WorldSaves/Machine_World.sav"));
        // The save read here is loaded with the same call Game.NewWorld uses for a new one.
        WorldSave.ReadWorldSave(reader, out WorldSave save);
        World loaded = new();
        loaded.LoadOrGenerateWorld(save, _ => { });
        return loaded;
    }

    // Cells high above the terrain of a one-chunk world.
    private static readonly Vector3i Furnace = new(10, 170, 10);
    /// <summary>
    /// Both machines sit at height 170 in the same chunk, 10 cells apart in X.
    /// </summary>
    private static readonly Vector3i Grinder = new(20, 170, 10);

    /// <summary>
    /// Grinder facing 0 at Grinder takes power at (19,171,9) from (18,171,9); two X shafts lead
    /// to a wind mill at (16,171,9) facing 1, whose output is the cell in +X.
    /// </summary>
    private static void BuildMill()
    {
        Assert.True(BlockManager.PlaceBlock(Grinder, B(BaseContent.GrinderBlock), 0));
        Assert.True(BlockManager.PlaceBlock(new(18, 171, 9), B(BaseContent.WoodenShaftBlock), 12));
        Assert.True(BlockManager.PlaceBlock(new(17, 171, 9), B(BaseContent.WoodenShaftBlock), 8));
        Assert.True(BlockManager.PlaceBlock(new(16, 171, 9), B(BaseContent.WindMillBlock), 1));
    }

    [Fact]
    public void CrudeFurnaceSmeltsSandWithFuelAndKeepsItsState()
    {
        Game.Run(() =>
        {
            World world = Game.NewWorld(7, 1, "Machine World");
            Assert.True(BlockManager.PlaceBlock(Furnace, B(BaseContent.CrudeFurnaceBlock), 2));
            // Stone cannot go in the cell above the furnace: the furnace takes that cell too, as
            // breaking it later shows.
            Assert.False(BlockManager.PlaceBlock(Furnace + Vector3i.UnitY, B(BaseContent.StoneBlock)));
            var furnace = (CrudeFurnaceBlockEntity)BlockManager.GetBlockEntity(Furnace)!;
            // Slot 0 is the input, slot 1 the fuel and slot 2 the output.
            furnace.Inventory.SetSlot(0, I(BaseContent.SandBlockItem), 2);
            furnace.Inventory.SetSlot(1, I(BaseContent.OakWoodLogBlockItem), 1);

            // After about 610 ticks one sand has become crude glass, one sand is left and the log
            // is used up; a cook measured in 600ths fits this one-glass result.
            Ticks(610);
            Assert.Equal(I(BaseContent.CrudeGlassBlockItem), furnace.Inventory.GetSlot(2).Item);
            Assert.Equal(1, furnace.Inventory.GetSlot(2).ItemCount);
            Assert.Equal(1, furnace.Inventory.GetSlot(0).ItemCount);
            Assert.Null(furnace.Inventory.GetSlot(1).Item);
            // Both progress values are kept to compare exactly after the reload.
            float cook = furnace.GetCookProgress(), burn = furnace.GetBurnProgress();
            Assert.InRange(burn, 1100 / 600f, 1200 / 600f);

            world = Reload(world);
            furnace = (CrudeFurnaceBlockEntity)BlockManager.GetBlockEntity(Furnace)!;
            // Exact equality: the saved values come back unchanged, not reset or recomputed.
            Assert.Equal(cook, furnace.GetCookProgress());
            Assert.Equal(burn, furnace.GetBurnProgress());
            Assert.Equal(I(BaseContent.SandBlockItem), furnace.Inventory.GetSlot(0).Item);
            Assert.Equal(I(BaseContent.CrudeGlassBlockItem), furnace.Inventory.GetSlot(2).Item);
            Assert.Equal(1, furnace.Inventory.GetSlot(2).ItemCount);

            // Breaking the upper cell breaks the furnace, frees both cells and drops the contents.
            Assert.True(BlockManager.BreakBlock(Furnace + Vector3i.UnitY));
            // The centre of the furnace's lower cell; each search is limited to radius 1 and to
            // one item type.
            Vector3 centre = Furnace.ToVector3() + Vector3.One / 2;
            Assert.Single(DroppedItem.GetDroppedItemsInRange(centre, 1f, 0f, I(BaseContent.SandBlockItem)));
            Assert.Single(DroppedItem.GetDroppedItemsInRange(centre, 1f, 0f, I(BaseContent.CrudeGlassBlockItem)));
            BlockManager.GetBlock(Furnace, out Block below);
            BlockManager.GetBlock(Furnace + Vector3i.UnitY, out Block above);
            // Both the furnace cell and the cell above it are back to the default block.
            Assert.Equal(BlockManager.GetDefaultBlock(), below);
            Assert.Equal(BlockManager.GetDefaultBlock(), above);
            Unload(world);
        });
    }

    [Fact]
    public void FurnaceNeedsARecipeAndFuelAndLosesProgressWhenTheFireGoesOut()
    {
        Game.Run(() =>
        {
            World world = Game.NewWorld(7, 1, "Machine World");
            // No rotation is given and the result is not asserted.
            BlockManager.PlaceBlock(Furnace, B(BaseContent.CrudeFurnaceBlock));
            var furnace = (CrudeFurnaceBlockEntity)BlockManager.GetBlockEntity(Furnace)!;

            // Stone has no furnace recipe: the leaves stay unburnt.
            furnace.Inventory.SetSlot(0, I(BaseContent.StoneBlockItem), 1);
            furnace.Inventory.SetSlot(1, I(BaseContent.OakLeavesBlockItem), 1);
            // Twenty ticks later nothing has cooked and the leaves are still there, so fuel is not
            // burnt without a matching recipe.
            Ticks(20);
            Assert.Equal(0f, furnace.GetCookProgress());
            Assert.Equal(1, furnace.Inventory.GetSlot(1).ItemCount);

            // Sand without fuel does not cook.
            furnace.Inventory.SetSlot(0, I(BaseContent.SandBlockItem), 1);
            // Passing null and 0 empties the fuel slot.
            furnace.Inventory.SetSlot(1, null, 0);
            Ticks(20);
            Assert.Equal(0f, furnace.GetCookProgress());

            // Leaves burn 50 ticks, then the progress falls back.
            furnace.Inventory.SetSlot(1, I(BaseContent.OakLeavesBlockItem), 1);
            Ticks(50);
            // After the 50 ticks the leaves last, cook progress is about 45 to 51 of 600 and the
            // fuel slot is empty.
            Assert.InRange(furnace.GetCookProgress(), 45 / 600f, 51 / 600f);
            Assert.Null(furnace.Inventory.GetSlot(1).Item);
            Ticks(40);
            // Forty ticks without fuel take progress down but not yet to zero; 80 more reach 0
            // with no glass produced.
            Assert.InRange(furnace.GetCookProgress(), 1 / 600f, 35 / 600f);
            Ticks(80);
            Assert.Equal(0f, furnace.GetCookProgress());
            Assert.Null(furnace.Inventory.GetSlot(2).Item);
            Unload(world);
        });
    }

    [Fact]
    public void WindMillPowersTheGrinderThroughShaftsToGrindStone()
    {
        Game.Run(() =>
        {
            World world = Game.NewWorld(7, 1, "Machine World");
            BuildMill();
            var grinder = (GrinderBlockEntity)BlockManager.GetBlockEntity(Grinder)!;
            // Two stone go in the grinder's input slot, 0; its output is slot 1.
            grinder.Inventory.SetSlot(0, I(BaseContent.StoneBlockItem), 2);

            Ticks(610);
            Assert.False(grinder.GetStalledStatus());
            Assert.Equal(I(BaseContent.SandBlockItem), grinder.Inventory.GetSlot(1).Item);
            Assert.Equal(1, grinder.Inventory.GetSlot(1).ItemCount);
            // The shaft between the others turns at speed 1 while the mill drives the grinder.
            Assert.Equal(1f, ((WoodenShaftBlockEntity)BlockManager.GetBlockEntity(new(17, 171, 9))!).RotationSpeed);

            // The network joins again from the loaded chunks.
            world = Reload(world);
            grinder = (GrinderBlockEntity)BlockManager.GetBlockEntity(Grinder)!;
            // Five ticks after loading are enough for the grinder to run again.
            Ticks(5);
            Assert.False(grinder.GetStalledStatus());

            // Breaking a shaft stalls the grinder and keeps its progress.
            Assert.True(BlockManager.BreakBlock(new(17, 171, 9)));
            // Two ticks let the break reach the grinder before its progress is recorded.
            Ticks(2);
            float progress = grinder.GetGrindingProgress();
            Ticks(20);
            Assert.True(grinder.GetStalledStatus());
            Assert.Equal(progress, grinder.GetGrindingProgress());
            // The shaft still next to the grinder no longer turns, as it has lost its link to the
            // mill.
            Assert.Equal(0f, ((WoodenShaftBlockEntity)BlockManager.GetBlockEntity(new(18, 171, 9))!).RotationSpeed);
            Unload(world);
        });
    }

    /// <summary>
    /// A power source with a fixed production and no consumption that records the power level the
    /// network hands it each tick.
    /// </summary>
    private class Producer(int production) : IMechanicalSystem
    {
        public float Level;
        public int GetPowerProduction() => production;
        public int GetPowerConsumption() => 0;
        public void MechanicalPowerTick(float powerLevel) => Level = powerLevel;
    }

    [Fact]
    public void NetworkSharesTheRatioOfProductionToConsumption()
    {
        Game.Run(() =>
        {
            World world = Game.NewWorld(7, 1, "Machine World");
            // Placed from the grinder outwards, the other order from the job test.
            BlockManager.PlaceBlock(Grinder, B(BaseContent.GrinderBlock), 0);
            BlockManager.PlaceBlock(new(17, 171, 9), B(BaseContent.WoodenShaftBlock), 8);
            BlockManager.PlaceBlock(new(18, 171, 9), B(BaseContent.WoodenShaftBlock), 12);
            var grinder = (GrinderBlockEntity)BlockManager.GetBlockEntity(Grinder)!;
            var shaft = (WoodenShaftBlockEntity)BlockManager.GetBlockEntity(new(17, 171, 9))!;
            grinder.Inventory.SetSlot(0, I(BaseContent.StoneBlockItem), 1);

            Producer weak = new(5);
            MechanicalEnergySystem.AddProducer(new(16, 171, 9), weak, new(17, 171, 9));
            Ticks(20);
            // A producer of 5 gives level 0.5; with the 30 below giving 3, both fit the grinder
            // consuming 10 (5/10 and 30/10). At 0.5 the grinder stalls and makes no progress.
            Assert.Equal(0.5f, weak.Level);
            Assert.Equal(0.5f, shaft.RotationSpeed);
            Assert.True(grinder.GetStalledStatus());
            Assert.Equal(0f, grinder.GetGrindingProgress());

            // The weak producer is removed before the strong one is added at the same cell.
            MechanicalEnergySystem.RemoveProducer(new(16, 171, 9));
            Producer strong = new(30);
            MechanicalEnergySystem.AddProducer(new(16, 171, 9), strong, new(17, 171, 9));
            Ticks(20);
            // At 3 the grinder runs and its progress grows.
            Assert.Equal(3f, shaft.RotationSpeed);
            Assert.False(grinder.GetStalledStatus());
            Assert.True(grinder.GetGrindingProgress() > 0f);
            // Removed so the producer does not stay registered in the static energy system after
            // the test.
            MechanicalEnergySystem.RemoveProducer(new(16, 171, 9));
            Unload(world);
        });
    }
}
