/*
 * Drives world saving and the world selection screen the way the menus do, reaching private
 * members through the Get, Call and Click helpers. A world is created with Fresh, changed, saved
 * and unloaded, then read back from ./WorldSaves into a new World. The test then compares blocks,
 * rotations, block entities and entities. Other tests cover the autosave timer, the rule that a
 * new save name must not already exist, and listing and deleting saves.
 */
using System.Reflection;
using VoxelGame.BaseGame.Blocks.Misc;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.UI.Menus;

namespace VoxelGame.Tests;

public class WorldSaveTests
{
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    private static object? Get(object target, string field) => target.GetType().GetField(field, Any)!.GetValue(target);
    /// <summary>
    /// When target is a Type, the method is looked up on that type and invoked with a null
    /// instance. Otherwise it is looked up on the object's own type.
    /// </summary>
    private static object? Call(object? target, string method, params object?[] args) =>
        (target as Type ?? target!.GetType()).GetMethod(method, Any)!.Invoke(target is Type ? null : target, args);

    /// <summary>
    /// The entity registry is a static dictionary, and its values are the entities the manager
    /// currently holds.
    /// </summary>
    private static IEnumerable<Entity> Entities() =>
        ((Dictionary<Guid, Entity>)typeof(EntityManager).GetField("_entities", Any)!.GetValue(null)!).Values;

    /// <summary>Clicks a button of a menu the screen built, as a release over it would.</summary>
    private static void Click(UIMenu menu, string label)
    {
        // Single throws unless exactly one button has this label. The disabled check stops a test
        // from pressing a button that a user could not press.
        ButtonElement button = menu.Elements.OfType<ButtonElement>().Single(b => (string)Get(b, "_text")! == label);
        Assert.False((bool)Get(button, "_isDisabled")!, label + " is disabled");
        ((Action)Get(button, "_onClick")!)();
    }

    /// <summary>A new world after the previous one was unloaded the way "Save and Exit" does.</summary>
    private static World Fresh(int seed, string name)
    {
        Directory.CreateDirectory("./WorldSaves");
        // Save files take the world name with spaces turned into underscores, so "Save Trip"
        // becomes Save_Trip.sav. Deleting the file first keeps leftovers from earlier runs out of
        // the test.
        File.Delete("./WorldSaves/" + name.Replace(' ', '_') + ".sav");
        return Game.NewWorld(seed, 4, name);
    }

    [Fact]
    public void SaveAndExitThenPlaySelectedBringsTheWorldBack()
    {
        Game.Run(() =>
        {
            World world = Fresh(99, "Save Trip");
            Vector3i dug = new(20, 0, 20), log = new(40, 160, 40), chest = new(44, 160, 40), bench = new(48, 160, 40);
            while (world.GetBlock(dug + Vector3i.UnitY, out Block? above) && above != BlockManager.GetDefaultBlock()) dug.Y++;
            Assert.True(BlockManager.BreakBlock(dug));
            Assert.True(BlockManager.PlaceBlock(log, BlockManager.GetBlockByIdentifier(BaseContent.OakWoodLogBlock), 8));
            Assert.True(BlockManager.PlaceBlock(chest, BlockManager.GetBlockByIdentifier(BaseContent.ChestBlock), 2));
            Assert.True(BlockManager.PlaceBlock(bench, BlockManager.GetBlockByIdentifier(BaseContent.BasicWorkBenchBlock)));
            // The work bench has exactly one filler cell, and that cell must map back to the same
            // bench entity after the reload.
            Vector3i filler = ((BlockEntityConstruct)BlockManager.GetBlockEntity(bench)!).FillerPositions.Single();
            Item planks = ItemManager.GetItemByIdentifier(BaseContent.OakWoodPlanksBlockItem);
            ((ChestBlockEntity)BlockManager.GetBlockEntity(chest)!).Inventory.SetSlot(4, planks, 7);
            Entities().OfType<PlayerEntity>().Single().Position = new Vector3(30.5f, 150f, 50.25f);
            DroppedItem.CreateNew(planks, 3, new Vector3(60.5f, 170f, 60.5f), Vector3.Zero);

            // "Save and Exit" in the pause menu: saved, unloaded and back to the main menu on the next frame.
            world.SaveAndExit();
            Game.Frames(1);
            Assert.Null(World.Instance);
            Assert.Empty(Entities());
            // Once the world is unloaded, the filler cell must no longer resolve to any construct.
            Assert.Null(BlockEntityConstruct.GetConstruct(filler));

            // "Play Selected" reads the file the way the world list does and loads it into a new World.
            var save = (WorldSave)Call(typeof(WorldSelectionScreen), "ReadWorldSave", "./WorldSaves/Save_Trip.sav", 0L)!;
            save.Entities.Add(Guid.NewGuid(), "not an entity"u8.ToArray()); // one corrupt entry is skipped alone
            World loaded = new();
            loaded.LoadOrGenerateWorld(save, _ => { });

            Assert.True(loaded.GetBlock(dug, out Block? hole) && hole == BlockManager.GetDefaultBlock());
            Assert.True(loaded.GetBlock(log, out Block? logBlock) && logBlock!.Identifier == BaseContent.OakWoodLogBlock);
            // Dividing log by 32 gives the chunk coordinate, taking (40,160,40) to (1,5,1).
            // WorldToIndex picks the cell within that chunk whose stored rotation must still be 8.
            Assert.Equal(8, loaded.GetChunk(log / 32).BlockRotations[(ushort)Chunk.WorldToIndex(log)]);
            var chestEntity = (ChestBlockEntity)BlockManager.GetBlockEntity(chest)!;
            Assert.Equal(2, chestEntity.Rotation);
            Assert.Equal((planks, 7), (chestEntity.Inventory.GetSlot(4).Item, chestEntity.Inventory.GetSlot(4).ItemCount));
            Assert.Same(BlockManager.GetBlockEntity(bench), BlockEntityConstruct.GetConstruct(filler));
            Assert.Equal(new Vector3(30.5f, 150f, 50.25f), Entities().OfType<PlayerEntity>().Single().Position);
            DroppedItem dropped = Entities().OfType<DroppedItem>().Single(d => d.Item == planks);
            Assert.Equal((planks, 3), (dropped.Item, dropped.Count));
            Assert.Equal("Save_Trip", save.Information.SaveName);

            // A loaded world keeps running and saves again over its longer old file: nothing of the old
            // file is left behind (the list shows the file's size).
            Game.Frames(2);
            dropped.Destroy();
            loaded.SaveAndExit();
            Game.Frames(1);
            Assert.Null(World.Instance);
            save = (WorldSave)Call(typeof(WorldSelectionScreen), "ReadWorldSave", "./WorldSaves/Save_Trip.sav", 0L)!;
            using MemoryStream written = new();
            // Serializing the re-read save in memory gives the exact byte length the file should
            // have. Any tail left over from the old file would make the file longer than this.
            WorldSave.SaveWorldSave(new BinaryWriter(written), save);
            Assert.Equal(written.Length, new FileInfo("./WorldSaves/Save_Trip.sav").Length);
        });
    }

    [Fact]
    public void PlayAutosavesEveryFiveMinutes()
    {
        Game.Run(() =>
        {
            // 158 frames of 1.9 s take minutes here, so the play clock starts at 299 s.
            World world = Fresh(7, "Autosave World");
            // Sets the private play clock directly. The next two frames take it to 299.9 and then
            // 300.1 seconds, just before and just after the five-minute autosave.
            world.GetType().GetField("timeSinceLastSave", Any)!.SetValue(world, 299.0);
            Game.Frames(1, 0.9);
            Assert.False(File.Exists("./WorldSaves/Autosave_World.sav"));
            Game.Frames(1, 0.2);
            Assert.True(File.Exists("./WorldSaves/Autosave_World.sav"));
        });
    }

    [Fact]
    public void CreateWorldNeedsAFreshSaveName()
    {
        Game.Run(() =>
        {
            var screen = new WorldSelectionScreen();
            Call(screen, "SwitchToWorldCreation");
            var name = (TextInputState)Get(screen, "_worldNameInput")!;
            // Each check writes the name, rebuilds the creation menu and reads the validity flag
            // that the rebuild computes.
            bool Valid(string value)
            {
                name.Value = value;
                Call(screen, "WorldCreationMenu");
                return (bool)Get(screen, "_newWorldValid")!;
            }

            Directory.CreateDirectory("./WorldSaves");
            // A Name_Rules_2.sav left from an earlier run would make the name that should be valid
            // fail.
            File.Delete("./WorldSaves/Name_Rules_2.sav");
            File.WriteAllText("./WorldSaves/Name_Rules.sav", "");
            Assert.False(Valid(""));
            Assert.False(Valid("Name Rules"));   // Name_Rules.sav is there
            Assert.True(Valid("Name Rules 2"));
            File.Delete("./WorldSaves/Name_Rules.sav");
        });
    }

    [Fact]
    public void WorldListShowsSavesNewestFirstAndDeleteSelectedRemovesOne()
    {
        Game.Run(() =>
        {
            World older = Fresh(5, "List Old");
            older.Save();
            // The pause keeps the two saves from being written at the same moment.
            Thread.Sleep(20);
            World newer = Fresh(6, "List New");
            newer.Save();
            File.WriteAllText("./WorldSaves/Broken.sav", "not a save");

            var screen = new WorldSelectionScreen();
            Call(screen, "LoadWorlds");
            var rows = (WorldSaveDataDisplay[])Get(screen, "_worldSaves")!;
            string[] names = rows.Select(r => r.SaveName).ToArray();
            Assert.DoesNotContain("Broken", names);
            Assert.True(Array.IndexOf(names, "List_New") < Array.IndexOf(names, "List_Old"));
            // The size column is text, and a save this small is shown in kilobytes.
            Assert.EndsWith("KB", rows.First(r => r.SaveName == "List_Old").WorldSize);

            // What a click on the "List Old" row does, then "Delete Selected".
            screen.GetType().GetField("_selectedWorld", Any)!.SetValue(screen, rows.First(r => r.SaveName == "List_Old"));
            // Builds the options menu for the current selection and presses its Delete Selected
            // button.
            Click((UIMenu)Call(screen, "OptionsSelect")!, "Delete Selected");

            Assert.False(File.Exists("./WorldSaves/List_Old.sav"));
            Assert.True(File.Exists("./WorldSaves/List_New.sav"));
            Assert.DoesNotContain(((WorldSaveDataDisplay[])Get(screen, "_worldSaves")!), r => r.SaveName == "List_Old");
            Assert.Null(Get(screen, "_selectedWorld"));
            File.Delete("./WorldSaves/Broken.sav");
        });
    }
}
