/*
 * Checks the inventory screen, crafting and chests by calling the game's own code on the GL thread
 * through Game.Run, each body starting from a new world. The recipe helpers build a crafting
 * button inside a menu and read its private disabled flag and click action by reflection, so a
 * craft runs exactly what a click runs, with no ImGui input. Item totals are summed over all
 * slots, so most checks hold wherever the inventory put a stack. Blocks go at one cell high above
 * the terrain, and dropped items are found by distance from a point.
 */
using System.Reflection;
using VoxelGame.BaseGame.Blocks.Crafting;
using VoxelGame.BaseGame.Blocks.Misc;
using VoxelGame.BaseGame.Entities;
using VoxelGame.BaseGame.UIMenus;
using VoxelGame.Engine.Entities;

namespace VoxelGame.Tests;

/// <summary>
/// The inventory screen, crafting at "Self", the Basic Workbench and the chest. The
/// blocks go in the air above the terrain, so the generated world does not matter.
/// </summary>
public class InventoryTests
{
    /// <summary>
    /// Matches instance fields of any access, which the private _isDisabled and _onClick fields
    /// need.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    private static readonly Vector3i Spot = new(20, 160, 20);
    /// <summary>
    /// Near is the centre of Spot's cell. Far is 30 cells away in X and Z, so a player made there
    /// never overlaps the placed blocks, and anything thrown at the player stays outside the 1.5
    /// search radius around Near.
    /// </summary>
    private static readonly Vector3 Near = new(20.5f, 160.5f, 20.5f), Far = new(50, 170, 50);

    /// <summary>
    /// Closes any menu a previous test left open: all tests share one thread and the static
    /// UIManager state, and the next world replaces the one the menu belonged to.
    /// </summary>
    private static World NewWorld()
    {
        UIManager.CloseUIMenu();
        return Game.NewWorld(7, 2);
    }

    private static DroppedItem[] DropsNear(Vector3 position) => DroppedItem.GetDroppedItemsInRange(position, 1.5f);

    /// <summary>
    /// Single throws when the self station has no recipe or more than one recipe for the output, so
    /// a duplicate recipe fails the test instead of one being picked.
    /// </summary>
    private static CraftingRecipe SelfRecipe(Identifier output) =>
        CraftingHelper.GetAvailableRecipes(BaseContent.SelfCraftingStation).Single(r => r.Output.Item.Identifier == output);

    /// <summary>
    /// Keeps the order GetAvailableRecipes returns; the workbench test compares whole sequences, so
    /// that order is checked too.
    /// </summary>
    private static Identifier[] Outputs(Identifier station) =>
        CraftingHelper.GetAvailableRecipes(station).Select(r => r.Output.Item.Identifier).ToArray();

    /// <summary>The recipe's button as the crafting panel builds it (inside a menu, as the screens do).</summary>
    private static ButtonElement Button(CraftingRecipe recipe, EntityInventory inventory, Vector3 dropAt)
    {
        UIManager.StartMenu();
        // dropAt is where the output lands when the inventory has no room, as the full-inventory
        // test shows with the player at Far and the drop at Near.
        ButtonElement button = recipe.CreateCraftingButtonUI(inventory, Vector2.Zero, dropAt, Vector3.Zero);
        UIManager.EndMenu();
        return button;
    }

    /// <summary>
    /// The null-forgiving operators make a renamed or missing field throw in the test instead of
    /// reading as false.
    /// </summary>
    private static bool Disabled(ButtonElement button) => (bool)typeof(ButtonElement).GetField("_isDisabled", Any)!.GetValue(button)!;

    /// <summary>What a release of the left button over the button runs.</summary>
    private static void Click(ButtonElement button) => ((Action)typeof(ButtonElement).GetField("_onClick", Any)!.GetValue(button)!)();

    /// <summary>
    /// Slots with no item compare null with the identifier and are skipped, so the result is the
    /// total over every matching stack.
    /// </summary>
    private static int Count(EntityInventory inventory, Identifier item) =>
        Enumerable.Range(0, inventory.TotalSlots).Select(inventory.GetSlot).Where(s => s.Item?.Identifier == item).Sum(s => s.ItemCount);

    [Fact]
    public void ClosingTheInventoryScreenThrowsTheHeldStack()
    {
        Game.Run(() =>
        {
            NewWorld();
            var player = new PlayerEntity(Near);
            // The player is not passed to any world or entity list; it only gives the screen an
            // inventory and a position.
            PlayerInventoryMenu.Create(player);
            Assert.True(UIManager.IsUIMenuOpen());

            // Five logs held on the cursor when the screen closes are expected to leave the cursor
            // and land as one dropped stack of 5 within 1.5 of Near, where the player stands.
            UIManager.SetHeldInfo(I(BaseContent.OakWoodLogBlockItem), 5);
            UIManager.CloseUIMenu();

            Assert.False(UIManager.IsUIMenuOpen());
            Assert.Null(UIManager.GetHeldInfo().Item1);
            DroppedItem thrown = Assert.Single(DropsNear(Near));
            Assert.Equal((BaseContent.OakWoodLogBlockItem, 5), (thrown.Item.Identifier, thrown.Count));
        });
    }

    [Fact]
    public void CraftingAtSelfTurnsALogIntoPlanksThenSticks()
    {
        Game.Run(() =>
        {
            NewWorld();
            var player = new PlayerEntity(Near);
            EntityInventory inventory = player.Inventory;
            CraftingRecipe planks = SelfRecipe(BaseContent.OakWoodPlanksBlockItem);
            // With an empty inventory the planks button is built disabled.
            Assert.True(Disabled(Button(planks, inventory, Near)));

            // The dirt is added first so the craft is seen to take only the log and leave the
            // unrelated stack alone.
            inventory.AddItemToInventory(I(BaseContent.DirtBlockItem), 3);
            inventory.AddItemToInventory(I(BaseContent.OakWoodLogBlockItem));
            ButtonElement button = Button(planks, inventory, Near);
            Assert.False(Disabled(button));
            // One click crafts once: the single log becomes 2 planks, the self recipe's output
            // count also checked in the workbench test.
            Click(button);
            Assert.Equal(0, Count(inventory, BaseContent.OakWoodLogBlockItem));
            Assert.Equal(2, Count(inventory, BaseContent.OakWoodPlanksBlockItem));
            Assert.Equal(3, Count(inventory, BaseContent.DirtBlockItem));

            CraftingRecipe sticks = SelfRecipe(BaseContent.StickItem);
            // Two planks giving two crafts fits a sticks recipe that takes one plank each; one
            // click then leaves 1 plank and 1 stick.
            Assert.True(CraftingHelper.HasItemsForRecipe(sticks, inventory, out int times));
            Assert.Equal(2, times);
            Click(Button(sticks, inventory, Near));
            Assert.Equal(1, Count(inventory, BaseContent.OakWoodPlanksBlockItem));
            Assert.Equal(1, Count(inventory, BaseContent.StickItem));
            // Nothing is dropped because the inventory had room for every output.
            Assert.Empty(DropsNear(Near));
        });
    }

    [Fact]
    public void ARecipeNeedsEveryIngredientAndTakesThemFromSeveralStacks()
    {
        Game.Run(() =>
        {
            NewWorld();
            var inventory = new EntityInventory(36);
            CraftingRecipe knife = SelfRecipe(BaseContent.FlintKnifeItem);
            inventory.SetSlot(0, I(BaseContent.FlintItem), 3);
            // With only flint there is no craft, and the out count is 0 rather than left unset.
            Assert.False(CraftingHelper.HasItemsForRecipe(knife, inventory, out int none));
            Assert.Equal(0, none);
            inventory.SetSlot(5, I(BaseContent.StickItem), 2);
            // Three flint and two sticks give two crafts, which fits one of each per knife: the
            // sticks run out first.
            Assert.True(CraftingHelper.HasItemsForRecipe(knife, inventory, out int twice));
            Assert.Equal(2, twice);

            // Twine takes 2 fiber: one from each of two stacks, which then read as empty slots (the
            // twine goes into the first).
            CraftingRecipe twine = SelfRecipe(BaseContent.TwineItem);
            inventory.SetSlot(1, I(BaseContent.FiberItem), 1);
            inventory.SetSlot(2, I(BaseContent.FiberItem), 1);
            Click(Button(twine, inventory, Near));
            Assert.Equal((BaseContent.TwineItem, 1), (inventory.GetSlot(1).Item!.Identifier, inventory.GetSlot(1).ItemCount));
            Assert.Null(inventory.GetSlot(2).Item);
            // The knife was never crafted, so its ingredients are untouched.
            Assert.Equal((3, 2), (Count(inventory, BaseContent.FlintItem), Count(inventory, BaseContent.StickItem)));
        });
    }

    [Fact]
    public void CraftedOutputIsDroppedWhenTheInventoryIsFull()
    {
        Game.Run(() =>
        {
            NewWorld();
            // The player is at Far so the overflow drop is seen at the button's dropAt, Near,
            // rather than at the player.
            var player = new PlayerEntity(Far);
            EntityInventory inventory = player.Inventory;
            // Every slot but the first holds 100 dirt, the stack limit shown by the merging test,
            // so no slot can take planks.
            for (int i = 1; i < inventory.TotalSlots; i++) inventory.SetSlot(i, I(BaseContent.DirtBlockItem), 100);
            inventory.SetSlot(0, I(BaseContent.OakWoodLogBlockItem), 2);

            Click(Button(SelfRecipe(BaseContent.OakWoodPlanksBlockItem), inventory, Near));

            // The log is still used even though the output could not fit: 2 logs become 1.
            Assert.Equal(1, inventory.GetSlot(0).ItemCount);
            Assert.Equal(0, Count(inventory, BaseContent.OakWoodPlanksBlockItem));
            DroppedItem dropped = Assert.Single(DropsNear(Near));
            Assert.Equal((BaseContent.OakWoodPlanksBlockItem, 2), (dropped.Item.Identifier, dropped.Count));
        });
    }

    [Fact]
    public void TheWorkbenchOpensItsScreenWithOnlyTheWorkbenchRecipes()
    {
        Game.Run(() =>
        {
            NewWorld();
            var player = new PlayerEntity(Far);
            // The player is at Far so its body does not block the two cells the workbench needs.
            Assert.True(BlockManager.PlaceBlock(Spot, B(BaseContent.BasicWorkBenchBlock), 0, player));
            Assert.True(BlockManager.Interact(Spot, player));
            Assert.True(UIManager.IsUIMenuOpen());
            UIManager.CloseUIMenu();

            Identifier station = ((CraftingBenchBlock)B(BaseContent.BasicWorkBenchBlock)).StationType;
            // Planks and sticks are offered at both stations, each list in its own fixed order.
            Assert.Equal(
                [BaseContent.OakWoodPlanksBlockItem, BaseContent.StickItem, BaseContent.WoodenGearItem, BaseContent.WoodenShaftBlockItem,
                 BaseContent.WindMillBlockItem, BaseContent.OakWoodBeamBlockItem, BaseContent.CrudeFurnaceBlockItem, BaseContent.ChestBlockItem,
                 BaseContent.GrinderBlockItem],
                Outputs(station));
            Assert.Equal(
                [BaseContent.OakWoodPlanksBlockItem, BaseContent.StickItem, BaseContent.FlintKnifeItem, BaseContent.TwineItem,
                 BaseContent.FlintAxeItem, BaseContent.FlintShovelItem, BaseContent.FlintPickaxeItem, BaseContent.BasicWorkBenchBlockItem],
                Outputs(BaseContent.SelfCraftingStation));
            // The workbench's first recipe is planks, per the list above, and yields 4 where the
            // self station yields 2.
            Assert.Equal(4, CraftingHelper.GetAvailableRecipes(station)[0].Output.Count);
            Assert.Equal(2, SelfRecipe(BaseContent.OakWoodPlanksBlockItem).Output.Count);
        });
    }

    [Fact]
    public void AddingMergesUpToTheStackLimitThenFillsEmptySlots()
    {
        Game.Run(() =>
        {
            NewWorld();
            var inventory = new EntityInventory(3);
            Item stick = I(BaseContent.StickItem);
            inventory.SetSlot(1, stick, 90);

            // Adding 30 to a slot holding 90: 10 top it up to 100 and the other 20 go to the first
            // empty slot, 0. The return value is what did not fit, here 0.
            Assert.Equal(0, inventory.AddItemToInventory(stick, 30));
            Assert.Equal((100, 20), (inventory.GetSlot(1).ItemCount, inventory.GetSlot(0).ItemCount));

            // Adding 250: slot 0 takes 80 (20 to 100), slot 2 takes 100, and the remaining 70 are
            // returned.
            Assert.Equal(70, inventory.AddItemToInventory(stick, 250));
            Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(100, inventory.GetSlot(i).ItemCount));
        });
    }

    [Fact]
    public void AChestOpensOnUseAndDropsItsContentsWhenBroken()
    {
        Game.Run(() =>
        {
            NewWorld();
            var player = new PlayerEntity(Far);
            Assert.True(BlockManager.PlaceBlock(Spot, B(BaseContent.ChestBlock), 2, player));
            var chest = (ChestBlockEntity)BlockManager.GetBlockEntity(Spot)!;
            // A chest holds 27 slots; the save test checks its last slot, 26.
            Assert.Equal(27, chest.Inventory.TotalSlots);
            Assert.True(BlockManager.Interact(Spot, player));
            Assert.True(UIManager.IsUIMenuOpen());
            UIManager.CloseUIMenu();

            chest.Inventory.SetSlot(4, I(BaseContent.StickItem), 7);
            chest.Inventory.SetSlot(26, I(BaseContent.FlintItem), 3);
            // The chest comes back as its own item plus one drop per filled slot.
            Assert.True(BlockManager.BreakBlock(Spot, ToolType.Axe, Hardness.Flint, player));

            // Ordering by identifier text keeps the comparison independent of the order the drops
            // were made in.
            Assert.Equal(
                [(BaseContent.ChestBlockItem, 1), (BaseContent.FlintItem, 3), (BaseContent.StickItem, 7)],
                DropsNear(Near).Select(d => (d.Item.Identifier, d.Count)).OrderBy(d => d.Identifier.ToString()));
        });
    }

    [Fact]
    public void ClosingTheChestScreenThrowsTheHeldStack()
    {
        Game.Run(() =>
        {
            NewWorld();
            var player = new PlayerEntity(Far);
            Assert.True(BlockManager.PlaceBlock(Spot, B(BaseContent.ChestBlock), 2, player));
            Assert.True(BlockManager.Interact(Spot, player));
            Assert.True(UIManager.IsUIMenuOpen());

            UIManager.SetHeldInfo(I(BaseContent.StickItem), 6);
            UIManager.CloseUIMenu();

            Assert.Null(UIManager.GetHeldInfo().Item1);
            // Unlike the inventory screen test, the player stands at Far, and the thrown stack is
            // found there, not by the chest.
            DroppedItem thrown = Assert.Single(DropsNear(Far));
            Assert.Equal((BaseContent.StickItem, 6), (thrown.Item.Identifier, thrown.Count));
        });
    }

    [Fact]
    public void AChestsContentsSurviveItsChunksSaveAndLoad()
    {
        Game.Run(() =>
        {
            World world = NewWorld();
            // No player is passed, so nothing but the cell itself can refuse the placement.
            Assert.True(BlockManager.PlaceBlock(Spot, B(BaseContent.ChestBlock), 3));
            var chest = (ChestBlockEntity)BlockManager.GetBlockEntity(Spot)!;
            chest.Inventory.SetSlot(4, I(BaseContent.StickItem), 7);
            chest.Inventory.SetSlot(26, I(BaseContent.FlintItem), 3);

            // Shifting by 5 divides by 32, the chunk edge length this code assumes: Spot
            // (20,160,20) is in chunk (0,5,0).
            Chunk chunk = world.GetChunk(new Vector3i(Spot.X >> 5, Spot.Y >> 5, Spot.Z >> 5));
            using var stream = new MemoryStream();
            chunk.Save(new BinaryWriter(stream));
            // The stream is rewound so the reader starts at the first byte the chunk wrote.
            stream.Position = 0;
            var loaded = new Chunk(chunk.Position);
            loaded.Load(new BinaryReader(stream));

            // Block entities are keyed by the cell's index inside its chunk, cast to ushort.
            var again = (ChestBlockEntity)loaded.BlockEntities[(ushort)Chunk.WorldToIndex(Spot)];
            Assert.Equal((Spot, (byte)3), (again.BlockPosition, again.Rotation));
            Assert.Equal((BaseContent.StickItem, 7), (again.Inventory.GetSlot(4).Item!.Identifier, again.Inventory.GetSlot(4).ItemCount));
            Assert.Equal((BaseContent.FlintItem, 3), (again.Inventory.GetSlot(26).Item!.Identifier, again.Inventory.GetSlot(26).ItemCount));
            // Exactly two of the 27 slots hold items after loading, so empty slots stay empty.
            Assert.Equal(2, Enumerable.Range(0, 27).Count(i => again.Inventory.GetSlot(i).Item != null));
        });
    }
}
