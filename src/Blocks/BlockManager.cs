/*
 * Holds the base block type and a static registry that builds all blocks on type initialization.
 * Init takes the world, gives each distinct texture path a dense id, and loads every texture both
 * singly and as one layered array in id order. Init must come before any edit. PlaceBlock and
 * BreakBlock swap the block in the world, then notify the block itself and the world, while
 * Interact forwards to the block's hook. Unknown ids resolve to Air.
 */
using VoxelGame.Chunks;
using VoxelGame.Entities;
using VoxelGame.Items;
using VoxelGame.Rendering;
using Box3 = OpenTK.Mathematics.Box3;
using Vector3 = OpenTK.Mathematics.Vector3;
using Vector3i = OpenTK.Mathematics.Vector3i;

namespace VoxelGame.Blocks;

/// <summary>
/// Event kinds passed to block hooks; blocks record the ones they handle in ListenedEventsMask.
/// </summary>
public enum BlockEvent
{
    None,
    BlockPlaced,
    BlockRemoved,
    Interacted,
}

/// <summary>
/// Shared data and overridable event hooks for one block kind; BlockManager holds one instance per
/// id.
/// </summary>
public class BaseBlock
{
    public string Name { get; protected set; }
    public BlockIDs ID { get; protected set; }
    public string[] UsedTextures { get; protected set; }
    public ushort[] TextureIDs { get; protected set; }
    public BlockRenderType RenderType { get; protected set; }

    public PhysicsInteraction PhysicsType { get; protected set; }

    public Box3 CollisionBox { get; protected set; }
    public BlockEvent ListenedEventsMask { get; protected set; }

    public CustomOrCrossBlockAnimation CustomOrCrossAnimation { get; protected set; }
    
    public int Hardness { get; protected set; }

    /// <summary>
    /// Null means breaking this block drops nothing.
    /// </summary>
    private ItemId? _droppedItem = null;

    public BaseBlock(string name, BlockIDs id, BlockRenderType renderType, string[] textures,
        PhysicsInteraction physics = PhysicsInteraction.InteractableCollidable)
    {
        Name = name;
        ID = id;
        RenderType = renderType;
        UsedTextures = textures;
        // Starts all zero; Init replaces it with ids resolved from the texture names.
        TextureIDs = new ushort[textures.Length];
        PhysicsType = physics;
        CustomOrCrossAnimation = CustomOrCrossBlockAnimation.None;
        CollisionBox = new Box3(Vector3.Zero, Vector3.One);
    }

    public BaseBlock(string name, BlockIDs id, BlockRenderType renderType, string[] textures,
        CustomOrCrossBlockAnimation animation, Box3 collider,
        PhysicsInteraction physics = PhysicsInteraction.InteractableCollidable)
    {
        Name = name;
        ID = id;
        RenderType = renderType;
        UsedTextures = textures;
        TextureIDs = new ushort[textures.Length];
        PhysicsType = physics;
        CustomOrCrossAnimation = animation;
        CollisionBox = collider;
    }

    /// <summary>
    /// Returns this so registrations can chain it onto the constructor inside AddBlock.
    /// </summary>
    public virtual BaseBlock SetDroppedItem(ItemId item)
    {
        _droppedItem = item;
        return this;
    }

    public virtual void OnInteracted(Vector3i currentBlockPosition, PlayerEntity player)
    {
    }

    public virtual void OnSelfBlockEvent(BlockEvent eventType, Vector3i currentBlockPosition)
    {
    }

    public virtual void OnExternalBlockEvent(BlockEvent eventType, Vector3i currentBlockPosition,
        BaseBlock triggeringBlock, Vector3i triggerOffset)
    {
    }

    /// <summary>
    /// Yields either nothing or exactly one of the configured item, with a count of 1.
    /// </summary>
    public virtual (BaseItem[] itemTypes, byte[] itemCounts) GetDroppedItems()
    {
        if (_droppedItem == null)
            return (Array.Empty<BaseItem>(), Array.Empty<byte>());
        return (new[] { ItemManager.GetItemByID(_droppedItem.Value) }, new byte[] { 1 });
    }

    public void SetTextureIDs(ushort[] ids)
    {
        TextureIDs = ids;
    }
}

public static class BlockManager
{
    /// <summary>
    /// Texture handle of the layered array built in Init; zero until then.
    /// </summary>
    public static int AllBlockTextureId { get; private set; }

    private const string BlockTexturePath = "./Textures/Blocks/";

    private static readonly BaseBlock _defaultBlock;
    private static readonly Dictionary<BlockIDs, BaseBlock> _blocks = new();
    /// <summary>
    /// Maps bare texture names such as Dirt to individually loaded texture handles.
    /// </summary>
    private static readonly Dictionary<string, int> _individualBlockTextures = new();
    private static World _world;

    /// <summary>
    /// Keyed by full path without extension; values are dense ids from zero in first-seen order.
    /// </summary>
    private static readonly Dictionary<string, ushort> _alreadyLoadedTextures = new();
    private static ushort _nextTextureId = 0;
    
    public static BaseBlock GetBlockByID(BlockIDs id)
    {
        if (_blocks.TryGetValue(id, out var block))
            return block;
        return _defaultBlock;
    }

    /// <summary>
    /// Returns 0 for names that were never loaded, including any call made before Init.
    /// </summary>
    public static int GetBlockTexture(string name)
    {
        if (_individualBlockTextures.TryGetValue(name, out int texture))
            return texture;
        return 0;
    }

    /// <summary>
    /// AddAllBlocks must run first so that Air is already registered when the fallback is read.
    /// </summary>
    static BlockManager()
    {
        AddAllBlocks();
        _defaultBlock = GetBlockByID(BlockIDs.Air);
    }

    /// <summary>
    /// Places newBlock only where the world holds Air. For collidable blocks the collision box is
    /// moved to the position first, so the unit box at (3,5,7) spans (3,5,7) to (4,6,8), and any
    /// entity inside cancels placement.
    /// </summary>
    public static bool PlaceBlock(Vector3i position, BaseBlock newBlock)
    {
        if (!_world.GetBlock(position, out var block) || block == null)
            return false;

        if (block.ID != BlockIDs.Air)
            return false; // can't place a block where there already exists another

        // if it's a physical block, check if it intersects with any entity
        if (newBlock.PhysicsType == PhysicsInteraction.InteractableCollidable)
            if (_world.PhysicsEngine.CheckIfEntityWithinBounds(
                    newBlock.CollisionBox.Translated((Vector3)position)))
                return false; // do not interact block with entity

        // The world is updated before both events fire, so the handlers run with the new block
        // already stored.
        _world.UpdateBlock(position, newBlock);
        newBlock.OnSelfBlockEvent(BlockEvent.BlockPlaced, position);
        _world.TriggerBlockEvent(BlockEvent.BlockPlaced, position, newBlock);
        return true;
    }

    /// <summary>
    /// Replaces a non-Air block with Air, returning false for Air or an unreadable position; no
    /// drops are produced here.
    /// </summary>
    public static bool BreakBlock(Vector3i position)
    {
        if (!_world.GetBlock(position, out var block) || block == null)
            return false;

        if (block.ID == BlockIDs.Air)
            return false;

        var air = GetBlockByID(BlockIDs.Air);

        _world.UpdateBlock(position, air);
        // The removed block gets its own event after Air is stored, then the world is notified.
        block.OnSelfBlockEvent(BlockEvent.BlockRemoved, position);
        _world.TriggerBlockEvent(BlockEvent.BlockRemoved, position, block);
        return true;
    }

    /// <summary>
    /// Forwards to the block's hook without checking ListenedEventsMask; Air's hook does nothing.
    /// </summary>
    public static void Interact(Vector3i position, PlayerEntity entity)
    {
        if (!_world.GetBlock(position, out var block) || block == null)
            return;

        block.OnInteracted(position, entity);
    }

    /// <summary>
    /// Must run before PlaceBlock, BreakBlock or Interact, which use the stored world.
    /// </summary>
    public static void Init(World world)
    {
        _world = world;

        foreach (var block in _blocks.Values)
        {
            var t = new ushort[block.UsedTextures.Length];
            // Each name reuses its path's id or takes the next free one; with nothing loaded yet,
            // Grass's names become 0,0,0,0,1,2.
            for (var i = 0; i < block.UsedTextures.Length; ++i)
                if (_alreadyLoadedTextures.TryGetValue(BlockTexturePath + block.UsedTextures[i],
                        out var texId))
                    t[i] = texId;
                else
                {
                    t[i] = _nextTextureId;
                    _alreadyLoadedTextures.Add(BlockTexturePath + block.UsedTextures[i], _nextTextureId);
                    _nextTextureId++;
                }

            block.SetTextureIDs(t);
        }

        int prefix = BlockTexturePath.Length;
        // Sorting by id puts each path at the index equal to its id, matching the ids stored in
        // the blocks' TextureIDs.
        string[] texPaths = _alreadyLoadedTextures.OrderBy(key => key.Value).Select(key => key.Key+".png").ToArray();

        for (int i = 0; i < texPaths.Length; ++i)
        {
            // The key is the bare name: for ./Textures/Blocks/Dirt.png it takes 4 characters from
            // index 18, giving Dirt.
            _individualBlockTextures.Add(texPaths[i].Substring(prefix, texPaths[i].Length-prefix-".png".Length), // removes file location and extension
                OpenGLGen.LoadTexture(texPaths[i], OpenGLGen.TextureFiltering.Point, true)
            );
            Console.WriteLine("Individually loaded block texture: " + texPaths[i].Substring(prefix, texPaths[i].Length-prefix-".png".Length));
        }
        
        // Every texture path goes into one 16 by 16 array, in id order.
        AllBlockTextureId = OpenGLGen.LoadTextureArray(texPaths, 16, 16);
    }

    /// <summary>
    /// Registers each block kind once; the solid kinds list six texture names, the plants two.
    /// </summary>
    private static void AddAllBlocks()
    {
        AddBlock(new BaseBlock("Air", BlockIDs.Air, BlockRenderType.None, Array.Empty<string>(),
            PhysicsInteraction.None));
        AddBlock(new BaseBlock("Grass", BlockIDs.Grass, BlockRenderType.Solid,
            new[] { "GrassSide", "GrassSide", "GrassSide", "GrassSide", "GrassTop", "Dirt" },
            PhysicsInteraction.InteractableCollidable).SetDroppedItem(ItemId.Dirt));
        AddBlock(new BaseBlock("Dirt", BlockIDs.Dirt, BlockRenderType.Solid,
            new[] { "Dirt", "Dirt", "Dirt", "Dirt", "Dirt", "Dirt" },
            PhysicsInteraction.InteractableCollidable).SetDroppedItem(ItemId.Dirt));
        AddBlock(new BaseBlock("Stone", BlockIDs.Stone, BlockRenderType.Solid,
            new[] { "Stone", "Stone", "Stone", "Stone", "Stone", "Stone" },
            PhysicsInteraction.InteractableCollidable).SetDroppedItem(ItemId.Stone));
        AddBlock(new BaseBlock("Oak Wood Log", BlockIDs.OakWoodLog, BlockRenderType.Solid,
            new[] { "Wood", "Wood", "Wood", "Wood", "WoodTop", "WoodTop" },
            PhysicsInteraction.InteractableCollidable).SetDroppedItem(ItemId.OakWoodLog));
        AddBlock(new BaseBlock("Oak Leaves", BlockIDs.OakLeaves, BlockRenderType.Transparent,
            new[] { "Leaf", "Leaf", "Leaf", "Leaf", "Leaf", "Leaf" },
            PhysicsInteraction.InteractableCollidable).SetDroppedItem(ItemId.OakLeaves));
        
        // Collision boxes narrower and shorter than a full block, e.g. 0.15 to 0.85 across and
        // 0.6875 high.
        AddBlock(new PlantBlock("Grass Blade", BlockIDs.GrassBlades,
            new[] { "GrassPlant", "GrassPlant" },
            new Box3(new Vector3(.15f, 0, .15f), new Vector3(.85f, .6875f, .85f))).SetDroppedItem(ItemId.GrassBlades));
        
        AddBlock(new PlantBlock("Dandelion", BlockIDs.Dandelion,
            new[] { "DandelionPlant", "DandelionPlant" },
            new Box3(new Vector3(.325f, 0, .325f), new Vector3(.675f, .625f, .675f))).SetDroppedItem(ItemId.Dandelion));
        
        AddBlock(new BaseBlock("Oak Plank", BlockIDs.OakWoodPlanks, BlockRenderType.Solid,
            new[] { "OakPlank", "OakPlank", "OakPlank", "OakPlank", "OakPlank", "OakPlank" },
            PhysicsInteraction.InteractableCollidable).SetDroppedItem(ItemId.OakWoodPlanks));


        AddBlock(new CraftingTableBlock("Crafting Table", BlockIDs.CraftingTable,
            new[] { "CraftingTableSide", "CraftingTableSide", "CraftingTableSide", "CraftingTableSide", 
                "CraftingTableTop", "OakPlank" }).SetDroppedItem(ItemId.CraftingTable));
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate id, which fails type initialization of BlockManager.
    /// </summary>
    private static void AddBlock(BaseBlock block)
    {
        _blocks.Add(block.ID, block);
    }
}
