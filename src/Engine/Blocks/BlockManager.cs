/*
 * Keeps the registry of block types by identifier and the shared block texture arrays, and passes
 * place, break, replace and interact requests on to the world. Block models call
 * GetTextureArrayEntry while they are built, and it hands out array layer numbers. Initialize then
 * registers the blocks, picks the default block, loads the albedo and ORM texture arrays in that
 * layer order, and finally calls each block's Initialize. Placing and breaking compare the current
 * block with the default block, update the world, run the block's callback and emit a block event.
 */
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.UI;
using System;
using System.Collections.Generic;
using System.IO;
using VoxelGame.BaseGame.Entities;

namespace VoxelGame.Engine.Blocks;

public static class BlockManager
{
    /// <summary>
    /// Read by GetBlockByIdentifier and rebuilt by AddAllBlocks, whose Dictionary.Add throws on a
    /// duplicate identifier.
    /// </summary>
    private static readonly Dictionary<Identifier, Block> _blocks = [];

    /// <summary>
    /// Maps a texture path to its layer in the albedo array; a path's value always equals its
    /// position in _addedAlbedoTextures, which keeps the loaded layers aligned with the numbers
    /// handed out.
    /// </summary>
    private static readonly Dictionary<string, uint> _textureArrayMapping = [];
    private static readonly List<string> _addedAlbedoTextures = [];

    /// <summary>
    /// Single textures keyed by path, filled by Initialize for every albedo path and every derived
    /// ORM path.
    /// </summary>
    private static readonly Dictionary<string, Texture> _individuallyLoadedTexture = [];

    public static Texture AllBlockAlbedoTextures { get; private set; }
    public static Texture AllBlockOcclusionRoughnessMetallicTextures { get; private set; }

    private static Block _defaultBlock;
    /// <summary>
    /// Counts the registered names, so it always equals the length of _addedAlbedoTextures.
    /// </summary>
    private static uint _nextTextureArrayIndex = 0;

    /// <summary>
    /// An unknown identifier falls back to the default block instead of failing; before Initialize
    /// that fallback is unassigned.
    /// </summary>
    public static Block GetBlockByIdentifier(Identifier id) => _blocks.TryGetValue(id, out Block? value) ? value : _defaultBlock;

    public static Block GetDefaultBlock() => _defaultBlock;

    /// <summary>
    /// Returns a texture's layer and registers the texture the first time it is seen: "a.png" gets
    /// 0, "b.png" gets 1, and asking for "a.png" again returns 0 without adding anything. Only
    /// names registered before Initialize takes its snapshot end up in the loaded arrays.
    /// </summary>
    public static uint GetTextureArrayEntry(string name)
    {
        if (_textureArrayMapping.TryGetValue(name, out uint value)) return value;

        _textureArrayMapping.Add(name, _nextTextureArrayIndex);
        _addedAlbedoTextures.Add(name);
        _nextTextureArrayIndex++;

        // The counter was already advanced, so the new entry's index is one less than it.
        return _nextTextureArrayIndex - 1;
    }

    /// <summary>
    /// A missing or null entry falls back to a UI sprite: a name ending in "-ORM" gets the blank
    /// sprite, and any other name gets the missing-texture sprite.
    /// </summary>
    public static Texture GetIndividualTexture(string name) => _individuallyLoadedTexture.TryGetValue(name, out Texture? value) && (value != null) ? value : name.EndsWith("-ORM") ? UISprites.Get(UISpriteID.Blank) : UISprites.Get(UISpriteID.MissingTexture);

    /// <summary>
    ///     Gets a block from a given position.
    /// </summary>
    /// <param name="position">Position of block to access. </param>
    /// <returns>Whether a block was found.</returns>
    public static bool GetBlock(OpenTK.Mathematics.Vector3i position, out Block block)
    {
        if (!World.Instance.GetBlock(position, out block!)) return false;
        return true;
    }

    /// <summary>
    ///     Places a block at the given position.
    ///     It will only place the block if the position holds the default block and no entity is in the way.
    /// </summary>
    /// <param name="position">Position to place in.</param>
    /// <param name="newBlock">The block to set the place block to.</param>
    public static bool PlaceBlock(OpenTK.Mathematics.Vector3i position, Block newBlock, byte requestedRotation = 0, PlayerEntity? player = null)
    {
        // A position the world cannot resolve, or one that holds null, counts as not placeable.
        if (!World.Instance.GetBlock(position, out var currentBlock) || (currentBlock == null))
        {
            return false;
        }
        // Placement may only overwrite the default block.
        if (currentBlock != _defaultBlock)
        {
            return false;
        }
        // The entity check applies only to collidable interactable blocks; the collider is moved
        // to the target position so its bounds are compared in world space.
        if (newBlock.PhysicsInteraction == PhysicsInteraction.InteractableCollidable)
        {
            if (World.Instance.PhysicsEngine.CheckIfEntityWithinBounds(newBlock.Collider.Translated(position)))
            {
                return false;
            }
        }

        // The world is updated before the placement callback runs, so the callback already sees
        // the new block in place.
        World.Instance.UpdateBlock(position, newBlock, requestedRotation);
        if (player == null)
        {
            newBlock.OnExternalPlaced(position);
        }
        else
        {
            newBlock.OnPlayerPlaced(player, position);
        }

        World.Instance.EmitBlockEvent(BaseGameEvents.BlockPlaced, position, newBlock);

        return true;
    }

    /// <summary>
    ///     Breaks a block at a position.
    ///     It will place an air block.
    /// </summary>
    /// <param name="position">Position of the block to break.</param>
    public static bool BreakBlock(OpenTK.Mathematics.Vector3i position, ToolType tool = ToolType.None, Hardness toolHardness = Hardness.None, PlayerEntity? player = null)
    {
        if (!World.Instance.GetBlock(position, out var currentBlock) || (currentBlock == null))
        {
            return false;
        }
        // Breaking the default block does nothing and returns false.
        if (currentBlock == _defaultBlock)
        {
            return false;
        }

        var defaultBlock = GetDefaultBlock();

        // The break callback runs before the world is updated, so the world still holds the old
        // block while the callback runs.
        if (player == null)
        {
            currentBlock.OnExternalBroke(position);
        }
        else
        {
            currentBlock.OnPlayerBroke(player, position, tool, toolHardness);
        }

        // The default block takes the place with rotation reset to 0; the event that follows
        // carries the block that was removed.
        World.Instance.UpdateBlock(position, defaultBlock, 0);

        World.Instance.EmitBlockEvent(BaseGameEvents.BlockDestroyed, position, currentBlock);

        return true;
    }

    /// <summary>
    ///     Replaces a block, without regard for existing collisions.
    /// </summary>
    public static bool ReplaceBlock(OpenTK.Mathematics.Vector3i position, Block newBlock, byte requestedRotation = 0)
    {
        // There is no default-block or collision check here, the result is always true, and the
        // external callback is used even when a player caused the change.
        World.Instance.UpdateBlock(position, newBlock, requestedRotation);
        newBlock.OnExternalPlaced(position);

        World.Instance.EmitBlockEvent(BaseGameEvents.BlockUpdated, position, newBlock);
        return true;
    }

    public static bool Interact(OpenTK.Mathematics.Vector3i position, PlayerEntity player, ToolType heldTool = ToolType.None)
    {
        if (!World.Instance.GetBlock(position, out var currentBlock) || (currentBlock == null))
        {
            return false;
        }

        // The result is whatever the block's own interaction handler returns.
        return currentBlock.OnPlayerInteracted(player, position, heldTool);
    }

    public static BlockEntity? GetBlockEntity(OpenTK.Mathematics.Vector3i position)
    {
        // An arithmetic right shift by CHUNK_LOG_SIZE divides by the chunk size and rounds toward
        // negative infinity, so a coordinate of -1 falls in chunk -1, not chunk 0.
        var chunk = World.Instance.GetChunk(new OpenTK.Mathematics.Vector3i(position.X >> Chunk.CHUNK_LOG_SIZE, position.Y >> Chunk.CHUNK_LOG_SIZE, position.Z >> Chunk.CHUNK_LOG_SIZE));
        // Block entities are keyed by the position's index inside its chunk.
        return chunk == null ? null : chunk.BlockEntities.TryGetValue((ushort)Chunk.WorldToIndex(position), out var be) ? be : null;
    }

    /// <summary>
    ///     Initializes the block manager by resetting it to original state.
    /// </summary>
    /// <remarks>
    ///     This also adds all the given blocks and loads their textures.
    /// </remarks>
    public static void Initialize(List<Block> allBlocks)
    {
        // Call custom registration method
        AddAllBlocks(allBlocks);

        // Looked up only after all blocks are added; if ("Engine", "Air") is not in the list, the
        // lookup returns whatever the default block already was.
        _defaultBlock = GetBlockByIdentifier(new Identifier("Engine", "Air"));

        // Snapshot of every texture registered so far, in layer order, so the albedo array and the
        // ORM list below use the same indexes.
        var addedAlbedoTextures = _addedAlbedoTextures.ToArray();
        foreach (var texture in addedAlbedoTextures)
        {
            _individuallyLoadedTexture.Add(texture, OpenGLGen.LoadTexture(Path.GetFileName(texture), texture, TextureFiltering.Point));
            Console.WriteLine("Individually loaded block texture: " + texture);
        }
        // Layers follow the snapshot order, which matches the indexes handed out by
        // GetTextureArrayEntry; each layer is 16 by 16.
        AllBlockAlbedoTextures = OpenGLGen.LoadTextureArray("Block Texture Array", addedAlbedoTextures, 16, 16);

        var defaultOrmTexturePath = "./Engine/Textures/Default-ORM.png";
        var defaultOrmTexture = OpenGLGen.LoadTexture(Path.GetFileName(defaultOrmTexturePath), defaultOrmTexturePath, TextureFiltering.Point);
        _individuallyLoadedTexture.Add(defaultOrmTexturePath, defaultOrmTexture);
        var ormTextures = new string[addedAlbedoTextures.Length];
        for (var i = 0; i < addedAlbedoTextures.Length; i++)
        {
            var texture = addedAlbedoTextures[i];
            // Builds the ORM path by swapping the last four characters, so "dirt.png" becomes
            // "dirt-ORM.png"; names are expected to end in ".png".
            var testingPath = texture[..^".png".Length] + "-ORM.png";

            if (File.Exists(testingPath))
            {
                ormTextures[i] = testingPath;
                _individuallyLoadedTexture.Add(testingPath, OpenGLGen.LoadTexture(Path.GetFileName(testingPath), testingPath, TextureFiltering.Point));
                Console.WriteLine("Individually loaded ORM block texture: " + testingPath);
            }
            else
            {
                // A missing ORM file means this layer uses the default ORM texture, and the
                // derived path is mapped to that same texture so lookups by it still succeed.
                ormTextures[i] = defaultOrmTexturePath;
                _individuallyLoadedTexture.Add(testingPath, defaultOrmTexture);
            }
        }
        // Built from ormTextures, which runs parallel to the albedo snapshot, so layer i of both
        // arrays belongs to the same block texture.
        AllBlockOcclusionRoughnessMetallicTextures = OpenGLGen.LoadTextureArray("Block ORM Texture Array", ormTextures, 16, 16);
        // Call all initialize methods
        foreach (var block in _blocks.Values)
        {
            // Runs last so that blocks can rely on the default block and on the loaded textures.
            block.Initialize();
        }
    }

    private static void AddAllBlocks(List<Block> blocks)
    {
        _blocks.Clear();

        foreach (var block in blocks)
        {
            AddBlock(block);
        }
    }

    private static Block AddBlock(Block block)
    {
        _blocks.Add(block.Identifier, block);
        return block;
    }
}
