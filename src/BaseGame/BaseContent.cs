/*
 * Supplies the base game's blocks, items, crafting stations, recipes and entity definitions to the
 * engine through IContentProvider. Initialize builds shared render resources (the block highlight
 * material and quad, the crosshair texture), hooks world creation so each new world gets a player,
 * and starts MechanicalEnergySystem. GetBlocks finds block types by reflection. GetItems takes
 * block models from BlockManager, so blocks should be registered first. GetCraftingStations and
 * GetRecipes look up items through ItemManager, so items should be registered before either is
 * called. Recipes name stations only by the identifiers declared at the top.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using VoxelGame.BaseGame.Blocks;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Chunks.Generation;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;
using VoxelGame.Engine.Shaders;
using VoxelGame.Engine.UI;
using Vector2 = OpenTK.Mathematics.Vector2;
using Vector3 = OpenTK.Mathematics.Vector3;

namespace VoxelGame.BaseGame;

public class BaseContent : IContentProvider
{
    /// <summary>
    /// Namespace part shared by every Identifier below, so all base content is keyed under the same
    /// mod name.
    /// </summary>
    public static readonly string BaseModName = "BaseGame";
    /// <summary>
    /// Block identifiers. Items refer to them to say which block they place and to fetch that
    /// block's model from BlockManager.
    /// </summary>
    public static readonly Identifier DirtBlock = new(BaseModName, "DirtBlock");
    public static readonly Identifier FlintPileBlock = new(BaseModName, "FlintPileBlock");
    public static readonly Identifier GrassBlock = new(BaseModName, "GrassBlock");
    public static readonly Identifier StoneBlock = new(BaseModName, "StoneBlock");
    public static readonly Identifier BasicWorkBenchBlock = new(BaseModName, "BasicWorkBenchBlock");
    public static readonly Identifier WindMillBlock = new(BaseModName, "WindMillBlock");
    public static readonly Identifier WoodenShaftBlock = new(BaseModName, "WoodenShaftBlock");
    public static readonly Identifier DandelionBlock = new(BaseModName, "DandelionBlock");
    public static readonly Identifier OakLeavesBlock = new(BaseModName, "OakLeavesBlock");
    public static readonly Identifier GrassBladesBlock = new(BaseModName, "GrassBladesBlock");
    public static readonly Identifier ShortGrassBladesBlock = new(BaseModName, "ShortGrassBladesBlock");
    public static readonly Identifier OakWoodLogBlock = new(BaseModName, "OakWoodLogBlock");
    public static readonly Identifier OakWoodPlanksBlock = new(BaseModName, "OakWoodPlanksBlock");
    public static readonly Identifier OakSaplingBlock = new(BaseModName, "OakSaplingBlock");
    public static readonly Identifier CrudeGlassBlock = new(BaseModName, "CrudeGlassBlock");
    public static readonly Identifier OakWoodBeamBlock = new(BaseModName, "OakWoodBeamBlock");
    public static readonly Identifier CrudeFurnaceBlock = new(BaseModName, "CrudeFurnaceBlock");
    public static readonly Identifier ChestBlock = new(BaseModName, "ChestBlock");
    public static readonly Identifier GrinderBlock = new(BaseModName, "GrinderBlock");
    public static readonly Identifier SandBlock = new(BaseModName, "SandBlock");

    /// <summary>
    /// Identifiers for block entities, under the same mod name as the blocks.
    /// </summary>
    public static readonly Identifier CrudeFurnaceBlockEntity = new(BaseModName, "CrudeFurnaceBlockEntity");
    public static readonly Identifier ChestBlockEntity = new(BaseModName, "ChestBlockEntity");
    public static readonly Identifier GrinderBlockEntity = new(BaseModName, "GrinderBlockEntity");

    /// <summary>
    /// Item identifiers. The string, not the field name, is the identifier value. It carries an
    /// "Item" prefix and can differ from the field, e.g. OakWoodLogBlockItem is "ItemOakWoodBlock".
    /// </summary>
    public static readonly Identifier BasicWorkBenchBlockItem = new(BaseModName, "ItemBasicWorkBenchBlock");
    public static readonly Identifier DirtBlockItem = new(BaseModName, "ItemDirtBlock");
    public static readonly Identifier FlintItem = new(BaseModName, "ItemFlint");
    public static readonly Identifier GrassBlockItem = new(BaseModName, "ItemGrassBlock");
    public static readonly Identifier StoneBlockItem = new(BaseModName, "ItemStoneBlock");
    public static readonly Identifier WindMillBlockItem = new(BaseModName, "ItemWindMillBlock");
    public static readonly Identifier WoodenShaftBlockItem = new(BaseModName, "ItemWoodenShaftBlock");
    public static readonly Identifier DandelionBlockItem = new(BaseModName, "ItemDandelionBlock");
    public static readonly Identifier GrassBladesBlockItem = new(BaseModName, "ItemGrassBladesBlock");
    public static readonly Identifier FiberItem = new(BaseModName, "ItemFiber");
    public static readonly Identifier OakWoodLogBlockItem = new(BaseModName, "ItemOakWoodBlock");
    public static readonly Identifier OakWoodPlanksBlockItem = new(BaseModName, "ItemOakWoodPlanksBlock");
    public static readonly Identifier OakLeavesBlockItem = new(BaseModName, "ItemOakLeavesBlock");
    public static readonly Identifier ShortGrassBladesBlockItem = new(BaseModName, "ItemShortGrassBladesBlock");
    public static readonly Identifier WoodenGearItem = new(BaseModName, "ItemWoodenGear");
    public static readonly Identifier StickItem = new(BaseModName, "ItemStick");
    public static readonly Identifier TwineItem = new(BaseModName, "ItemTwine");
    public static readonly Identifier FlintKnifeItem = new(BaseModName, "ItemFlintKnife");
    public static readonly Identifier FlintAxeItem = new(BaseModName, "ItemFlintAxe");
    public static readonly Identifier FlintShovelItem = new(BaseModName, "ItemFlintShovel");
    public static readonly Identifier FlintPickaxeItem = new(BaseModName, "ItemFlintPickaxe");
    public static readonly Identifier OakSaplingBlockItem = new(BaseModName, "ItemOakSaplingBlock");
    public static readonly Identifier CrudeGlassBlockItem = new(BaseModName, "ItemCrudeGlassBlock");
    public static readonly Identifier OakWoodBeamBlockItem = new(BaseModName, "ItemOakWoodBeamBlock");
    public static readonly Identifier CrudeFurnaceBlockItem = new(BaseModName, "ItemCrudeFurnaceBlock");
    public static readonly Identifier ChestBlockItem = new(BaseModName, "ItemChestBlock");
    public static readonly Identifier GrinderBlockItem = new(BaseModName, "ItemGrinderBlock");
    public static readonly Identifier SandBlockItem = new(BaseModName, "ItemSandBlock");

    /// <summary>
    /// Crafting station identifiers. GetCraftingStations creates a station for each, and every
    /// recipe lists the stations it can be made at by these values.
    /// </summary>
    public static readonly Identifier GatheringCraftingStation = new(BaseModName, "GatheringCraftingStation");
    public static readonly Identifier SelfCraftingStation = new(BaseModName, "SelfCraftingStation");
    public static readonly Identifier BasicWorkbenchCraftingStation = new(BaseModName, "BasicWorkbenchCraftingStation");
    public static readonly Identifier CrudeFurnaceCraftingStation = new(BaseModName, "CrudeFurnaceCraftingStation");
    public static readonly Identifier GrinderCraftingStation = new(BaseModName, "GrinderCraftingStation");

    /// <summary>
    /// Builds the static render resources, registers the world-created handler and starts the
    /// mechanical energy system. The material must exist before the mesh upload, because the upload
    /// takes the material's shader. Each call adds another OnWorldCreated handler, so calling this
    /// twice would spawn two players per world.
    /// </summary>
    public void Initialize()
    {
        // Material using the dithered vertex and fragment shader pair. Both textures below are
        // attached to it by name.
        BlockHighlightMaterial = new Material(
            "Dithered Highlight",
            new Shader("./Engine/Shaders/dithered.vertex", "./Engine/Shaders/dithered.frag", true));
        // Textures are keyed by name ("albedo", "dither"). Calling AddOrModifyAdditionalTexture
        // again with the same name modifies that entry rather than adding a second one.
        BlockHighlightMaterial.AddOrModifyAdditionalTexture("albedo",
            OpenGLGen.LoadTexture("Block Highlight", "./BaseGame/Textures/BlockHighlight.png",
                TextureFiltering.Point, true));
        BlockHighlightMaterial.AddOrModifyAdditionalTexture("dither",
            OpenGLGen.LoadTexture("BlueNoise", "./Engine/Textures/Dither.png", TextureFiltering.Linear, true));

        // Uploads a 1×1 quad centred on the origin in the XY plane at z = 0. The V coordinate is
        // flipped against Y: the vertex at y = -0.5 gets v = 1 and the one at y = 0.5 gets v = 0.
        // Indices 0,3,2 and 2,1,0 split it into two triangles sharing the 0–2 diagonal.
        BlockHighlightMesh = OpenGLGen.UploadMesh(new[]
        {
            new Vertex(new Vector3(-0.5f, -0.5f, 0f), new Vector2(0f, 1f)),
            new Vertex(new Vector3(-0.5f, 0.5f, 0f), new Vector2(0f, 0f)),
            new Vertex(new Vector3(0.5f, 0.5f, 0f), new Vector2(1f, 0f)),
            new Vertex(new Vector3(0.5f, -0.5f, 0f), new Vector2(1f, 1f))
        }, Vertex.Attributes, new uint[]
        {
            0, 3, 2,
            2, 1, 0
        }, BlockHighlightMaterial.Shader);
        
        // Crosshair texture, kept in a static field for other code to read.
        CrosshairTexture = OpenGLGen.LoadTexture("Checkerboard", "./BaseGame/Textures/Checkerboard512.png",
            TextureFiltering.Linear, true);

        // Runs on every world creation and registers a fresh PlayerEntity. It stands at the
        // horizontal centre of the world (world size in chunks times Chunk.CHUNK_SIZE, halved on X
        // and Z) at height 106.
        GlobalEvents.OnWorldCreated += world =>
        {
            EntityManager.RegisterEntity(
                new PlayerEntity(new Vector3(world.Size.X * Chunk.CHUNK_SIZE / 2, 106, world.Size.Z * Chunk.CHUNK_SIZE / 2)));
        };
        
        MechanicalEnergySystem.Initialize();
    }

    /// <summary>
    /// Assigned only in Initialize. The null! initialisers silence nullability checks, so reading
    /// these before Initialize runs yields null despite the non-nullable types.
    /// </summary>
    public static Material BlockHighlightMaterial = null!;
    public static Mesh BlockHighlightMesh = null!;
    public static Texture CrosshairTexture = null!;

    /// <summary>
    /// Scans every type in the executing assembly (the one containing this class) and creates one
    /// instance of each concrete type assignable to Block. The order of the result follows
    /// Assembly.GetTypes, which does not promise any particular order. A type that fails to
    /// construct is logged and skipped, so the remaining blocks still load. With no matching types
    /// the list comes back empty.
    /// </summary>
    public List<Block> GetBlocks()
    {
        List<Block> blocks = new();

        Type[] types = Assembly.GetExecutingAssembly().GetTypes();
        
        Console.WriteLine("Loading 'BaseContent' block content!");
        foreach (Type type in types)
        {
            // IsAssignableFrom matches Block subclasses at any depth of inheritance, not only
            // direct children.
            if (!typeof(Block).IsAssignableFrom(type)) continue;

            Console.WriteLine("Found block: " + type.FullName);

            // Abstract types cannot be instantiated, so Activator.CreateInstance would throw for
            // them; they are filtered out with a log line instead.
            if (type.IsAbstract)
            {
                Console.WriteLine(
                    "Not loading block '" + type.FullName + "', due to it being an abstract implementation!");
                continue;
            }

            try
            {
                // Activator.CreateInstance(Type) needs a public parameterless constructor. Without
                // one it throws, and the throw lands in the catch below. The pattern also turns a
                // null or non-Block result into an exception so it takes the same logging path.
                if (Activator.CreateInstance(type) is not Block block)
                {
                    throw new NullReferenceException("Failed to create new instance of block '" + type.FullName +
                                                     "', unknown cause.");
                }

                blocks.Add(block);
                Console.WriteLine("Successfully added block '" + type.FullName + "'!");
            }
            catch (Exception ex)
            {
                // Logs the full exception text, including the stack trace, and leaves this block
                // out of the returned list.
                Console.WriteLine($"Failed to load block '{type.FullName}', Exception: {ex}");
            }
        }

        return blocks;
    }

    /// <summary>
    /// Builds a new item list on each call, loading each icon texture again. Block items pass their
    /// block identifier and take the block's GeneralModel via ?., so a block missing from
    /// BlockManager yields a null model rather than failing. Plain items (stick, gear, flint,
    /// fiber, twine) pass null for both block and model and load their icons with point filtering.
    /// Tools, the oak beam, furnace, chest and grinder load glTF models instead. worldOffset (-0.5,
    /// 0, -0.5) shifts those models half a unit on X and Z. SetBurnProperties and
    /// SetRenderProperties return the item so they can be chained inside the initialiser.
    /// </summary>
    public List<Item> GetItems() => new()
    {
        new Item(GrassBlockItem, "Grass", "A dirt block with some grass on it", 100, GrassBlock,
            OpenGLGen.LoadTexture("GrassBlockItemIcon", "./BaseGame/Items/Textures/GrassBlock.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(GrassBlock)?.GeneralModel),
        new Item(DirtBlockItem, "Dirt", "A piece of dirt", 100, DirtBlock,
            OpenGLGen.LoadTexture("DirtBlockItemIcon", "./BaseGame/Items/Textures/Dirt.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(DirtBlock)?.GeneralModel),
        new Item(StoneBlockItem, "Stone", "A bit rough around the edges", 100, StoneBlock,
            OpenGLGen.LoadTexture("StoneBlockItemIcon", "./BaseGame/Items/Textures/Stone.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(StoneBlock)?.GeneralModel),
        new Item(GrassBladesBlockItem, "Grass Blades", "Some blades of grass.", 100, GrassBladesBlock,
            OpenGLGen.LoadTexture("GrassBladesItemIcon", "./BaseGame/Items/Textures/GrassBlades.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(GrassBladesBlock)?.GeneralModel),
        new Item(ShortGrassBladesBlockItem, "Short Grass Blades", "Some small blades of grass.", 100,
            ShortGrassBladesBlock,
            OpenGLGen.LoadTexture("ShortGrassBladesItemIcon", "./BaseGame/Items/Textures/ShortGrassBlades.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(ShortGrassBladesBlock)?.GeneralModel),
        new Item(OakWoodLogBlockItem, "Oak Wood", "Piece of an oak tree, should be useful!", 100, OakWoodLogBlock,
            OpenGLGen.LoadTexture("OakWoodBlockItemIcon", "./BaseGame/Items/Textures/OakWood.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(OakWoodLogBlock)?.GeneralModel).SetBurnProperties(1800),
        new Item(OakLeavesBlockItem, "Oak Leaves", "A pile of leaves from an oak tree.", 100, OakLeavesBlock,
            OpenGLGen.LoadTexture("OakLeavesBlockItemIcon", "./BaseGame/Items/Textures/OakLeaves.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(OakLeavesBlock)?.GeneralModel).SetBurnProperties(50),
        new Item(DandelionBlockItem, "Dandelion", "Pretty yellow flower!", 100, DandelionBlock,
            OpenGLGen.LoadTexture("DandelionBlockItemIcon", "./BaseGame/Items/Textures/Dandelion.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(DandelionBlock)?.GeneralModel),
        new Item(OakWoodPlanksBlockItem, "Oak Planks", "Finely crafted pieces of oak wood, into planks!", 100,
            OakWoodPlanksBlock,
            OpenGLGen.LoadTexture("OakPlankBlockItemIcon", "./BaseGame/Items/Textures/OakPlank.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(OakWoodPlanksBlock)?.GeneralModel).SetBurnProperties(600),
        new Item(StickItem, "Stick", "It's a stick... *Wack*", 100, null,
            OpenGLGen.LoadTexture("StickItemIcon", "./BaseGame/Items/Textures/Stick.png",
                TextureFiltering.Point, true), null).SetBurnProperties(25),
        new Item(BasicWorkBenchBlockItem, "Basic Workbench", "And so it begins...", 5, BasicWorkBenchBlock,
            OpenGLGen.LoadTexture("CraftingTableBlockItemIcon", "./BaseGame/Items/Textures/BasicWorkbench.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(BasicWorkBenchBlock)?.GeneralModel),

        new Item(WoodenGearItem, "Wooden Gear", "It's wood, but it can spin!", 100, null,
            OpenGLGen.LoadTexture("WoodenGearItemIcon", "./BaseGame/Items/Textures/WoodenGear.png",
                TextureFiltering.Point, true), null),
        new Item(WindMillBlockItem, "Wind Mill", "Don't put your finger in it, it bites.", 5, WindMillBlock,
            OpenGLGen.LoadTexture("WindMillBlockItemIcon", "./BaseGame/Items/Textures/WindMill.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(WindMillBlock)?.GeneralModel),
        new Item(WoodenShaftBlockItem, "Wooden Shaft", "YOU SPIN ME RIGHT ROUND BABY RIGHT ROUND", 50, WoodenShaftBlock,
            OpenGLGen.LoadTexture("WoodenShaftBlockItemIcon", "./BaseGame/Items/Textures/WoodenShaft.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(WoodenShaftBlock)?.GeneralModel),
        new Item(FlintItem, "Flint", "Found it lying around, it's mine now.", 100, null,
            OpenGLGen.LoadTexture("FlintItemIcon", "./BaseGame/Items/Textures/Flint.png",
                TextureFiltering.Point, true), null),
        new Item(FiberItem, "Fiber", "A few of these together could be useful!", 100, null,
            OpenGLGen.LoadTexture("FiberItemIcon", "./BaseGame/Items/Textures/Fiber.png",
                TextureFiltering.Point, true), null),
        new Item(TwineItem, "Twine", "Tie em up!", 100, null,
            OpenGLGen.LoadTexture("TwineItemIcon", "./BaseGame/Items/Textures/Twine.png",
                TextureFiltering.Point, true), null),

        new ToolItem(FlintAxeItem, "Flint Axe", "May I axe you a question?", ToolType.Axe,
            Hardness.Flint, 2f, OpenGLGen.LoadTexture(
                "AxeItemIcon", "./BaseGame/Items/Textures/Axe.png",
                TextureFiltering.Point, true), null),
        new ToolItem(FlintShovelItem, "Flint Shovel", "May I axe you a question?", ToolType.Shovel,
            Hardness.Flint, 2f, OpenGLGen.LoadTexture(
                "ShovelItemIcon", "./BaseGame/Items/Textures/Shovel.png",
                TextureFiltering.Point, true), null),
        new ToolItem(FlintPickaxeItem, "Flint Pickaxe", "Breaking ground!", ToolType.Pickaxe,
            Hardness.Flint, 2f, OpenGLGen.LoadTexture(
                "PickaxeItemIcon", "./BaseGame/Items/Textures/Pickaxe.png",
                TextureFiltering.Point, true), null),
        new ToolItem(FlintKnifeItem, "Flint Knife", "It's got a point!", ToolType.Knife,
            Hardness.Flint, 2f, OpenGLGen.LoadTexture(
                "CopperKnifeItemIcon", "./BaseGame/Items/Textures/CopperKnife.png",
                TextureFiltering.Linear, false),
            GLTFLoader.GetOrLoadModel("./BaseGame/Items/Models/CopperKnife.glb"))
            .SetRenderProperties(1f, Vector3.Zero, Vector3.UnitY * 0.125f),
        new Item(OakSaplingBlockItem, "Oak Sapling", "Don't listen to what it says.\n*Let my leaves flow in the wind*",  100, OakSaplingBlock,
            OpenGLGen.LoadTexture("OakSaplingBlockIcon", "./BaseGame/Items/Textures/OakSapling.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(OakSaplingBlock)?.GeneralModel),
        new Item(CrudeGlassBlockItem, "Crude Glass", "It's a bit rough around the edges, but it's a start.", 100,
            CrudeGlassBlock,
            OpenGLGen.LoadTexture("CrudeGlassBlockIcon", "./BaseGame/Items/Textures/CrudeGlass.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(CrudeGlassBlock)?.GeneralModel),
        new Item(OakWoodBeamBlockItem, "Oak Wood Beam", "It is beaming with joy over its' creation.\nMaybe I should see a doctor...",
            100,
            OakWoodBeamBlock,
            OpenGLGen.LoadTexture("OakBeamIcon", "./BaseGame/Items/Textures/OakBeam.png",
                TextureFiltering.Linear, false),
            GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/OakBeam.glb"))
            .SetRenderProperties(handOffset: Vector3.Zero, worldOffset: new Vector3(-0.5f, 0, -0.5f))
            .SetBurnProperties(2400),
        new Item(CrudeFurnaceBlockItem, "Crude Furnace", "It'll melt anything that melts before it...\nIt'll be fine, right?", 10,
            CrudeFurnaceBlock,
            OpenGLGen.LoadTexture("CrudeFurnaceIcon", "./BaseGame/Items/Textures/CrudeFurnace.png",
                TextureFiltering.Linear, false),
            GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/CrudeFurnace.glb"))
            .SetRenderProperties(handOffset: new Vector3(-0.5f, -0.5f, -0.5f), worldOffset: new Vector3(-0.5f, 0, -0.5f)),
        new Item(ChestBlockItem, "Chest", "'99% chance it won't eat what I give it'\nRoll a dexterity check.", 100, ChestBlock,
            OpenGLGen.LoadTexture("ChestIcon", "./BaseGame/Items/Textures/Chest.png",
                TextureFiltering.Linear, false),
            GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/Chest.glb"))
            .SetRenderProperties(handOffset: Vector3.Zero, worldOffset: new Vector3(-0.5f, 0, -0.5f)),
        new Item(GrinderBlockItem, "Grinder", "I don't recommend putting your fingers near it...", 10,
            GrinderBlock,
            OpenGLGen.LoadTexture("GrinderIcon", "./BaseGame/Items/Textures/Grinder.png",
                TextureFiltering.Linear, false),
            GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/Grinder.glb"))
            .SetRenderProperties(0.125f),
        new Item(SandBlockItem, "Sand", "All of it's possibilities slip through your fingers.", 100, SandBlock,
            OpenGLGen.LoadTexture("SandIcon", "./BaseGame/Items/Textures/Sand.png",
                TextureFiltering.Linear, false),
            BlockManager.GetBlockByIdentifier(SandBlock)?.GeneralModel),
    };

    /// <summary>
    /// Each station gets a display name and an icon. Gathering, Basic Workbench, Crude Furnace and
    /// Grinder reuse an item's SlotRenderTexture, so the items from GetItems must already be known
    /// to ItemManager. Self uses the heart UI sprite.
    /// </summary>
    public List<CraftingStation> GetCraftingStations() => new()
    {
        new CraftingStation(GatheringCraftingStation, "Gathering",
            ItemManager.GetItemByIdentifier(FiberItem).SlotRenderTexture),
        new CraftingStation(SelfCraftingStation, "Self", UISprites.Get(UISpriteID.Heart)),
        new CraftingStation(BasicWorkbenchCraftingStation, "Basic Workbench",
            ItemManager.GetItemByIdentifier(BasicWorkBenchBlockItem).SlotRenderTexture),
        new CraftingStation(CrudeFurnaceCraftingStation, "Crude Furnace",
            ItemManager.GetItemByIdentifier(CrudeFurnaceBlockItem).SlotRenderTexture),
        new CraftingStation(GrinderCraftingStation, "Grinder",
            ItemManager.GetItemByIdentifier(GrinderBlockItem).SlotRenderTexture),
    };

    /// <summary>
    /// Recipes fall into groups by station. Gathering recipes have empty input arrays and yield one
    /// item from nothing. Self and Basic Workbench recipes convert materials, and the same output
    /// may appear at several stations with different rates. Planks: Self gives 2 per log, the
    /// workbench gives 4 per log. Sticks: Self gives 1 per plank, the workbench gives 8 per 2
    /// planks, i.e. 4 per plank. Glass is a two-step chain: 1 stone becomes 1 sand at the Grinder,
    /// then 1 sand becomes 1 crude glass at the Crude Furnace.
    /// </summary>
    public List<CraftingRecipe> GetRecipes() => new()
    {
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(OakLeavesBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(DandelionBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(GrassBladesBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(ShortGrassBladesBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(GrassBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(DirtBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(StoneBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(FlintItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(FiberItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(OakSaplingBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodLogBlockItem), 1),
            Array.Empty<CraftingItem>(), [GatheringCraftingStation]),

        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 2),
            new[] { new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodLogBlockItem), 1) }, [SelfCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 1),
            new[] { new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 1) },
            [SelfCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(FlintKnifeItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(FlintItem), 1),
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 1)
            }, [SelfCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 1),
            new[] { new CraftingItem(ItemManager.GetItemByIdentifier(FiberItem), 2) }, [SelfCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(FlintAxeItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(FlintItem), 2),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 1),
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 2),
            }, [SelfCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(FlintShovelItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(FlintItem), 1),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 1),
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 2),
            }, [SelfCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(FlintPickaxeItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(FlintItem), 3),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 1),
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 2),
            }, [SelfCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(BasicWorkBenchBlockItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 4),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 10),
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 5),
                new CraftingItem(ItemManager.GetItemByIdentifier(FlintKnifeItem), 1),
                new CraftingItem(ItemManager.GetItemByIdentifier(FlintAxeItem), 1),
            }, [SelfCraftingStation]),

        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 4),
            new[] { new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodLogBlockItem), 1) },
            [BasicWorkbenchCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 8),
            new[] { new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 2) },
            [BasicWorkbenchCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(WoodenGearItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 4),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 4)
            }, [BasicWorkbenchCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(WoodenShaftBlockItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(WoodenGearItem), 2),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 2),
                new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 2),
            }, [BasicWorkbenchCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(WindMillBlockItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(WoodenGearItem), 3),
                new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 4),
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 16),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 16)
            }, [BasicWorkbenchCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodBeamBlockItem), 1),
            new[] { new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodLogBlockItem), 1) },
            [BasicWorkbenchCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(CrudeFurnaceBlockItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(StoneBlockItem), 16),
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 12),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 8)
            }, [BasicWorkbenchCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(ChestBlockItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 16),
                new CraftingItem(ItemManager.GetItemByIdentifier(TwineItem), 8),
                new CraftingItem(ItemManager.GetItemByIdentifier(StickItem), 16)
            }, [BasicWorkbenchCraftingStation]),

        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(SandBlockItem), 1),
            new[] { new CraftingItem(ItemManager.GetItemByIdentifier(StoneBlockItem), 1) }, [GrinderCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(CrudeGlassBlockItem), 1),
            new[] { new CraftingItem(ItemManager.GetItemByIdentifier(SandBlockItem), 1) }, [CrudeFurnaceCraftingStation]),
        new CraftingRecipe(new CraftingItem(ItemManager.GetItemByIdentifier(GrinderBlockItem), 1),
            new[]
            {
                new CraftingItem(ItemManager.GetItemByIdentifier(StoneBlockItem), 4),
                new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodBeamBlockItem), 8),
                new CraftingItem(ItemManager.GetItemByIdentifier(OakWoodPlanksBlockItem), 24),
                new CraftingItem(ItemManager.GetItemByIdentifier(WoodenGearItem), 2),
                new CraftingItem(ItemManager.GetItemByIdentifier(WoodenShaftBlockItem), 2),
            }, [BasicWorkbenchCraftingStation]),
    };

    /// <summary>
    /// Declares the player entity type under the "Engine" namespace rather than BaseModName.
    /// Initialize's world handler constructs PlayerEntity directly instead of going through this
    /// definition.
    /// </summary>
    public List<EntityDefinition> GetEntities() =>
        new()
        {
            new EntityDefinition(new Identifier("Engine", "Player"), typeof(PlayerEntity))
        };
}
