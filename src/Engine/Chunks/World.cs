/*
 * Holds the voxel world as a flat grid of chunks and drives it each frame. The constructor
 * prepares the shared chunk materials and a mesh generator, and then LoadOrGenerateWorld fills the
 * grid from a save or generates it from a seed; the world is Ready only after that call. Block
 * edits go through UpdateBlock or UpdateBlockIfClear, which write chunk data and rotations and
 * mark the touched chunk and any bordering chunk dirty. Render advances entities, physics,
 * fixed-rate ticks and autosaves, then queues the chunk meshes for drawing. A save-and-exit
 * request is only recorded, and the next Render call carries it out.
 */
using System.Diagnostics;
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Chunks.Generation;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Physics;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Shaders;
using VoxelGame.Engine.UI;
using VoxelGame.Engine.UI.Menus;

namespace VoxelGame.Engine.Chunks;
#pragma warning disable CS8601
#pragma warning disable CS8602

public class World
{
    /// <summary>
    /// Static and shared by every World instance; they are created once, by the first constructor
    /// call.
    /// </summary>
    private static Material? _primaryChunkMaterial;
    private static Material? _secondaryChunkMaterial;

    /// <summary>
    /// Set by the constructor and cleared to null when a save-and-exit completes in Render.
    /// </summary>
    public static World? Instance;

    /// <summary>
    /// The size of the world in chunks.
    /// </summary>
    public Vector3i Size { get; private set; }

    /// <summary>
    /// Whether the world is loaded and ready.
    /// </summary>
    public bool Ready { get; private set; }

    public PhysicsEngine? PhysicsEngine { get; private set; }

    /// <summary>
    /// The in-game world time.
    /// </summary>
    public double WorldTime { get; private set; }

    /// <summary>
    /// The current tick of the world.
    /// </summary>
    public ulong CurrentTick { get; private set; }

    /// <summary>
    /// Leftover seconds not yet used up by ticks; Render carries the remainder between frames.
    /// </summary>
    private double timeSinceLastTick;
    private double timeSinceLastSave;

    /// <summary>
    /// 1/50 of a second, or 0.02 s, per tick.
    /// </summary>
    private double timeBetweenTicks = 1.0f / World.TicksPerSecond;
    /// <summary>
    /// Autosave interval in seconds of accumulated frame time.
    /// </summary>
    private double timeBetweenSaves = 300D;

    public const int TicksPerSecond = 50;

    /// <summary>
    /// Empty until LoadOrGenerateWorld runs, so Render's chunk loops do nothing before then. Chunk
    /// (x,y,z) sits at x + y*Size.X + z*Size.X*Size.Y.
    /// </summary>
    private Chunk[] _chunks = [];
    private MeshGenerator _meshGenerator;

    /// <summary>
    /// Static guard, so loading content and building materials happen only once per process even
    /// when a new World is constructed after returning to the menu.
    /// </summary>
    private static bool INITIAL_LOAD_COMPLETE = false;

    public World()
    {
        Instance = this;

        if (!World.INITIAL_LOAD_COMPLETE)
        {
            // Content is loaded before the materials are built, because they read BlockManager's
            // texture sets.
            ContentManager.LoadAllContent();
            DroppedItem.Initialize();
            
            _primaryChunkMaterial =
                new("Primary Chunk Material", 
                    new Shader("./Engine/Shaders/Chunk/chunk.vertex", "./Engine/Shaders/Chunk/chunk.frag"), 
                    BlockManager.AllBlockAlbedoTextures,
                    BlockManager.AllBlockOcclusionRoughnessMetallicTextures,
                    null,
                    1.0f,
                    1.0f,
                    1.0f,
                    0.0f);

            _secondaryChunkMaterial =
                new("Secondary Chunk Material", 
                    new Shader("./Engine/Shaders/Chunk/custom.vertex", "./Engine/Shaders/Chunk/chunk.frag"), 
                    BlockManager.AllBlockAlbedoTextures,
                    BlockManager.AllBlockOcclusionRoughnessMetallicTextures,
                    null,
                    1.0f,
                    1.0f,
                    1.0f,
                    0.0f);

            World.INITIAL_LOAD_COMPLETE = true;
        }

        if (_primaryChunkMaterial == null ||  _secondaryChunkMaterial == null)
        {
            throw new Exception("Chunk materials should be initialized... Where are they..?");
        }

        // The mesh generator takes the shaders of both materials, the full-block chunk shader and
        // the custom one.
        _meshGenerator = new MeshGenerator(_primaryChunkMaterial.Shader, _secondaryChunkMaterial.Shader);
    }

    /// <summary>
    /// Loads the world from the given save, populating the chunks.
    /// </summary>
    public void LoadOrGenerateWorld(WorldSave save, Action<string> stateUpdates)
    {
        // A save with no chunk entries counts as a new world, and such a world is generated rather
        // than loaded.
        bool loadingSave = save.ChunkData.Count > 0;
        WorldTime = save.Information.WorldTime;
        // The height is fixed at 6 chunks; only the X and Z extents come from the save.
        Size = new Vector3i(save.Information.WorldSize, 6, save.Information.WorldSize);
        // Kept for Save, which writes back into this same object, so Save needs this method to
        // have run first.
        _saveInfo = save.Information;

        stateUpdates("Loading chunks");

        Stopwatch sw = new Stopwatch();
        sw.Start();

        // Create and load the chunks from the save
        _chunks = new Chunk[(Size.X * Size.Y * Size.Z)];
        // z is the outer loop and x the inner one, so the chunks fill the flat array in ascending
        // index order.
        for (int z = 0; z < Size.Z; z++)
        {
            for (int y = 0; y < Size.Y; y++)
            {
                for (int x = 0; x < Size.X; x++)
                {
                    Chunk chunk = new Chunk(new Vector3i(x, y, z));

                    _chunks[z * Size.X * Size.Y + y * Size.X + x] = chunk;

                    if (loadingSave)
                    {
                        // Every position must have an entry in ChunkData, because the dictionary
                        // indexer throws for a missing key.
                        using (MemoryStream s = new(save.ChunkData[new Vector3i(x, y, z)]))
                        using (BinaryReader r = new(s))
                        {
                            chunk.Load(r);
                        }
                    }
                }
            }
        }

        sw.Stop();
        Console.WriteLine("Loading chunks took " + sw.Elapsed.TotalMilliseconds.ToString("0.##") + "ms");
        
        // Terrain and structures are generated only for new worlds, and terrain goes first because
        // the structure generator is built from the terrain generator.
        if (!loadingSave)
        {
            sw.Reset();
            sw.Start();

            stateUpdates("Generating terrain");

            // Generate the terrain
            TerrainGenerator terrainGenerator = new(save.Information.WorldSeed);

            terrainGenerator.Generate();

            sw.Stop();
            Console.WriteLine("Generating terrain took " + sw.Elapsed.TotalMilliseconds.ToString("0.##") + "ms");

            sw.Reset();
            sw.Start();

            stateUpdates("Generating structures");

            StructureGenerator generator = new StructureGenerator(terrainGenerator, save.Information.WorldSeed);

            generator.Generate();

            sw.Stop();
            Console.WriteLine("Generating structures took " + sw.Elapsed.TotalMilliseconds.ToString("0.##") + "ms");
        }

        stateUpdates("Starting physics engine");

        Console.WriteLine("Starting physics engine");
        // Created after every chunk exists and has its blocks.
        PhysicsEngine = new PhysicsEngine(this);

        if (loadingSave)
        {
            stateUpdates("Loading entities");

            Console.WriteLine("Loading entities");
            // Entities are restored only from a save; a new world starts with none from here.
            EntityManager.LoadEntities(save);
        }

        stateUpdates("Preparing world");

        Console.WriteLine("Preparing world");

        // A new world raises OnWorldCreated before the OnWorldLoaded event that every load raises.
        if (!loadingSave)
            GlobalEvents.OnWorldCreated(this);

        GlobalEvents.OnWorldLoaded(this);

        Input.ChangeCursorLock(true);

        // Ready becomes true only after every step above has finished.
        Ready = true;

        stateUpdates("Complete");

        Console.WriteLine("Complete");
    }

    /// <summary>
    /// Saves the entire world to the save file.
    /// </summary>
    public void Save()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        if (!Directory.Exists("./WorldSaves"))
        {
            Directory.CreateDirectory("./WorldSaves");
        }

        // Copies the live time and tick into the header object kept from loading, so the next load
        // resumes from them.
        _saveInfo.WorldTime = WorldTime;
        _saveInfo.LastPlayed = DateTime.Now;
        _saveInfo.WorldVersion = "v1";
        _saveInfo.CurrentTick = CurrentTick;

        WorldSave worldSave = new WorldSave();
        worldSave.Information = _saveInfo;

        using (MemoryStream s = new())
        using (BinaryWriter w = new(s))
        {
            // Save chunks
            for (int z = 0; z < Size.Z; z++)
            {
                for (int y = 0; y < Size.Y; y++)
                {
                    for (int x = 0; x < Size.X; x++)
                    {
                        // One stream is reused for every chunk: it is emptied before each chunk
                        // writes, and ToArray then copies out only that chunk's bytes.
                        s.SetLength(0);
                        _chunks[z * Size.X * Size.Y + y * Size.X + x].Save(w);

                        worldSave.ChunkData.Add(new Vector3i(x, y, z), s.ToArray());
                    }
                }
            }

            // The stopwatch is still running, so this figure is the time spent from the start of
            // Save.
            Console.WriteLine("Saving chunks took " + sw.Elapsed.TotalMilliseconds.ToString("0.##") + "ms");

            EntityManager.SaveEntities(worldSave);

            // The file name comes from the header's SaveName, and an existing file of that name is
            // overwritten.
            using (FileStream fs = File.Create("./WorldSaves/" + worldSave.Information.SaveName + ".sav"))
            using (BinaryWriter writer = new(fs))
            {
                WorldSave.SaveWorldSave(writer, worldSave);

                fs.Close();

                sw.Stop();
                Console.WriteLine("Save took " + sw.Elapsed.TotalMilliseconds.ToString("0.##") + "ms");
            }
        }
    }

    private bool _worldSaveAndExit = false;
    private WorldSaveData _saveInfo;

    /// <summary>
    /// Only records the request; the next Render call saves, frees the meshes and returns to the
    /// main menu.
    /// </summary>
    public void SaveAndExit()
    {
        _worldSaveAndExit = true;
    }

    /// <summary>
    /// Gets a chunk from its position in the world.
    /// </summary>
    public Chunk GetChunk(Vector3i position)
    {
        // Only the upper bounds are checked here; GetBlock and the update methods reject negative
        // points before they call this method. Example: with Size (2,6,2), chunk (1,2,1) is at
        // index 1 + 2*2 + 1*12 = 17.
        if (position.X >= Size.X || position.Z >= Size.Z || position.Y >= Size.Y)
            throw new ArgumentOutOfRangeException("Must do safety check on position for getting a chunk! Failed position: " + position);

        return _chunks[position.X + position.Y * Size.X + position.Z * Size.X * Size.Y];
    }

    /// <summary>
    /// Gets a block from its position in the world.
    /// </summary>
    public bool GetBlock(Vector3i point, out Block? block)
    {
        // Returns false with block null for any point outside the world, and true otherwise.
        block = null;

        if (point.X < 0 || point.Y < 0 || point.Z < 0 ||
            point.X >= Size.X * Chunk.CHUNK_SIZE || point.Y >= Size.Y * Chunk.CHUNK_SIZE || point.Z >= Size.Z * Chunk.CHUNK_SIZE)
            return false;

        // Shifting by CHUNK_LOG_SIZE turns block coordinates into chunk coordinates, which relies
        // on the chunk size being a power of two.
        Chunk chunk = GetChunk(new Vector3i(point.X >> Chunk.CHUNK_LOG_SIZE, point.Y >> Chunk.CHUNK_LOG_SIZE, point.Z >> Chunk.CHUNK_LOG_SIZE));

        block = chunk.Data[Chunk.WorldToIndex(point)];

        return true;
    }

    /// <summary>
    /// Updates a block in the world
    /// </summary>
    /// <param name="point">The position of the block</param>
    /// <param name="block">The new block</param>
    public void UpdateBlock(Vector3i point, Block block, byte requestedRotation = 0)
    {
        // Points outside the world are ignored without any error.
        if (point.X < 0 || point.Y < 0 || point.Z < 0 ||
            point.X >= Size.X * Chunk.CHUNK_SIZE || point.Y >= Size.Y * Chunk.CHUNK_SIZE || point.Z >= Size.Z * Chunk.CHUNK_SIZE)
            return;

        Vector3i chunkPos = new Vector3i(point.X >> Chunk.CHUNK_LOG_SIZE, point.Y >> Chunk.CHUNK_LOG_SIZE, point.Z >> Chunk.CHUNK_LOG_SIZE);
        Chunk chunk = GetChunk(chunkPos);

        ushort index = (ushort)Chunk.WorldToIndex(point);
        Block blockAtPoint = chunk.Data[index];

        // Any block entity of the block being replaced is destroyed first, so it does not stay
        // behind under the new block.
        if (blockAtPoint is IBlockEntityProvider)
        {
            BlockEntity entity = chunk.BlockEntities[index];
            entity.OnDestroyed();

            chunk.DestroyBlockEntity(index, entity);
        }

        chunk.Data[index] = block;

        byte rotation = 0;

        // Clamps the requested rotation to what the block allows. For example, Cardinal 6 gives 2;
        // Directional 7 gives 4, a multiple of 4 that Render reads as face 7/4 = 1; Vertical 1
        // gives 2, and Vertical 3 gives 3.
        if (block.Rotatability != RotationAvailability.None)
        {
            if (block.Rotatability == RotationAvailability.Cardinal)
                rotation = (byte)(requestedRotation % 4);
            else if (block.Rotatability == RotationAvailability.Directional)
                rotation = (byte)((requestedRotation / 4) * 4);
            else if (block.Rotatability == RotationAvailability.All)
                rotation = requestedRotation;
            else if (block.Rotatability == RotationAvailability.Vertical)
                rotation = (byte)MathHelper.Max(requestedRotation % 4, 2);
        }

        // Only non-zero rotations are stored, and a missing entry reads as 0 in Render through
        // TryGetValue.
        if (rotation == 0)
            chunk.BlockRotations.Remove(index);
        else if (!chunk.BlockRotations.TryAdd(index, rotation))
            chunk.BlockRotations[index] = rotation;

        // The new block entity is created after the rotation is settled, so it receives the
        // clamped value.
        if (block is IBlockEntityProvider entityProvider)
        {
            BlockEntity entity = entityProvider.CreateBlockEntity(point, rotation);
            chunk.AddBlockEntity(index, entity);

            entity.OnCreated();
        }

        chunk.IsDirty = true;

        // A block on a chunk face borders the next chunk, so that chunk is marked dirty too. Each
        // axis marks at most one neighbour, and none past the world edge. For example, x =
        // CHUNK_SIZE is the first column of chunk 1 and marks chunk 0.
        if (point.X % Chunk.CHUNK_SIZE == 0 && point.X >= Chunk.CHUNK_SIZE)
            GetChunk(chunkPos - Vector3i.UnitX).IsDirty = true;
        else if (point.X % Chunk.CHUNK_SIZE == Chunk.CHUNK_SIZE - 1 && point.X < Size.X * Chunk.CHUNK_SIZE - Chunk.CHUNK_SIZE)
            GetChunk(chunkPos + Vector3i.UnitX).IsDirty = true;

        if (point.Y % Chunk.CHUNK_SIZE == 0 && point.Y >= Chunk.CHUNK_SIZE)
            GetChunk(chunkPos - Vector3i.UnitY).IsDirty = true;
        else if (point.Y % Chunk.CHUNK_SIZE == Chunk.CHUNK_SIZE - 1 && point.Y < Size.Y * Chunk.CHUNK_SIZE - Chunk.CHUNK_SIZE)
            GetChunk(chunkPos + Vector3i.UnitY).IsDirty = true;

        if (point.Z % Chunk.CHUNK_SIZE == 0 && point.Z >= Chunk.CHUNK_SIZE)
            GetChunk(chunkPos - Vector3i.UnitZ).IsDirty = true;
        else if (point.Z % Chunk.CHUNK_SIZE == Chunk.CHUNK_SIZE - 1 && point.Z < Size.Z * Chunk.CHUNK_SIZE - Chunk.CHUNK_SIZE)
            GetChunk(chunkPos + Vector3i.UnitZ).IsDirty = true;
    }

    /// <summary>
    /// Like UpdateBlock, but it writes only where the current block is the default block, compared
    /// by reference. Unlike UpdateBlock, it neither removes nor creates block entities.
    /// </summary>
    public void UpdateBlockIfClear(Vector3i point, Block block, byte requestedRotation = 0)
    {
        if (point.X < 0 || point.Y < 0 || point.Z < 0 ||
            point.X >= Size.X * Chunk.CHUNK_SIZE || point.Y >= Size.Y * Chunk.CHUNK_SIZE || point.Z >= Size.Z * Chunk.CHUNK_SIZE)
            return;

        Vector3i chunkPos = new Vector3i(point.X >> Chunk.CHUNK_LOG_SIZE, point.Y >> Chunk.CHUNK_LOG_SIZE, point.Z >> Chunk.CHUNK_LOG_SIZE);
        Chunk chunk = GetChunk(chunkPos);

        ushort index = (ushort)Chunk.WorldToIndex(point);
        Block blockAtPoint = chunk.Data[index];

        // cannot override this block if it isn't the default one
        if (blockAtPoint != BlockManager.GetDefaultBlock())
            return;

        chunk.Data[index] = block;

        byte rotation = 0;

        if (block.Rotatability != RotationAvailability.None)
        {
            if (block.Rotatability == RotationAvailability.Cardinal)
                rotation = (byte)(requestedRotation % 4);
            else if (block.Rotatability == RotationAvailability.Directional)
                rotation = (byte)((requestedRotation / 4) * 4);
            else if (block.Rotatability == RotationAvailability.All)
                rotation = requestedRotation;
            else if (block.Rotatability == RotationAvailability.Vertical)
                rotation = (byte)MathHelper.Max(requestedRotation % 4, 2);
        }

        if (rotation == 0)
            chunk.BlockRotations.Remove(index);
        else if (!chunk.BlockRotations.TryAdd(index, rotation))
            chunk.BlockRotations[index] = rotation;

        chunk.IsDirty = true;

        if (point.X % Chunk.CHUNK_SIZE == 0 && point.X >= Chunk.CHUNK_SIZE)
            GetChunk(chunkPos - Vector3i.UnitX).IsDirty = true;
        else if (point.X % Chunk.CHUNK_SIZE == Chunk.CHUNK_SIZE - 1 && point.X < Size.X * Chunk.CHUNK_SIZE - Chunk.CHUNK_SIZE)
            GetChunk(chunkPos + Vector3i.UnitX).IsDirty = true;

        if (point.Y % Chunk.CHUNK_SIZE == 0 && point.Y >= Chunk.CHUNK_SIZE)
            GetChunk(chunkPos - Vector3i.UnitY).IsDirty = true;
        else if (point.Y % Chunk.CHUNK_SIZE == Chunk.CHUNK_SIZE - 1 && point.Y < Size.Y * Chunk.CHUNK_SIZE - Chunk.CHUNK_SIZE)
            GetChunk(chunkPos + Vector3i.UnitY).IsDirty = true;

        if (point.Z % Chunk.CHUNK_SIZE == 0 && point.Z >= Chunk.CHUNK_SIZE)
            GetChunk(chunkPos - Vector3i.UnitZ).IsDirty = true;
        else if (point.Z % Chunk.CHUNK_SIZE == Chunk.CHUNK_SIZE - 1 && point.Z < Size.Z * Chunk.CHUNK_SIZE - Chunk.CHUNK_SIZE)
            GetChunk(chunkPos + Vector3i.UnitZ).IsDirty = true;
    }

    /// <summary>
    /// Each field left null matches any block, and with both null every block matches.
    /// </summary>
    public struct BlockSearchParameters
    {
        public Identifier? BlockID;
        public PhysicsInteraction? PhysicsInteraction;
    }

    public struct BlockSearchResult
    {
        public Vector3i Position;
        public Block Block;
    }

    /// <summary>
    /// Scans a cube of side 2*radius-1 centred on point. A radius of 1 yields only the point
    /// itself, and a radius of 0 or less yields nothing. Positions outside the world are skipped.
    /// </summary>
    public BlockSearchResult[] GetBlocksAroundPoint(Vector3i point, int radius, BlockSearchParameters? search)
    {
        List<BlockSearchResult> blocks = new List<BlockSearchResult>();

        Chunk? currentChunk = null;
        Block currentBlock;

        Vector3i finalPos = point;
        Vector3i chunkPos = point / Chunk.CHUNK_SIZE;
        for (int x = -radius + 1; x <= radius - 1; x++)
        {
            finalPos.X = point.X + x;
            chunkPos.X = finalPos.X >> Chunk.CHUNK_LOG_SIZE;
            // A negative coordinate is skipped by the finalPos check, and one past the far edge by
            // the chunk check.
            if (chunkPos.X >= Size.X || finalPos.X < 0)
                continue;

            for (int y = -radius + 1; y <= radius - 1; y++)
            {
                finalPos.Y = point.Y + y;
                chunkPos.Y = finalPos.Y >> Chunk.CHUNK_LOG_SIZE;
                if (chunkPos.Y >= Size.Y || finalPos.Y < 0)
                    continue;

                for (int z = -radius + 1; z <= radius - 1; z++)
                {
                    finalPos.Z = point.Z + z;
                    chunkPos.Z = finalPos.Z >> Chunk.CHUNK_LOG_SIZE;
                    if (chunkPos.Z >= Size.Z || finalPos.Z < 0)
                        continue;

                    // The last chunk used is kept, so a new lookup happens only when the position
                    // crosses into another chunk.
                    if (currentChunk == null || currentChunk.Position != chunkPos)
                        currentChunk = GetChunk(chunkPos);

                    // Masking with CHUNK_SIZE_MINUS_ONE gives the local coordinate. The index is x
                    // + z*ChunkSize + y*ChunkSize², written out here instead of calling
                    // Chunk.WorldToIndex.
                    currentBlock = currentChunk.Data[(finalPos.X & Chunk.CHUNK_SIZE_MINUS_ONE) + (finalPos.Y & Chunk.CHUNK_SIZE_MINUS_ONE) * (WorldSettings.ChunkSize * WorldSettings.ChunkSize) + (finalPos.Z & Chunk.CHUNK_SIZE_MINUS_ONE) * WorldSettings.ChunkSize];

                    if (search != null)
                    {
                        if (search.Value.BlockID != null  && search.Value.BlockID.Value != currentBlock.Identifier)
                            continue;
                        
                        if (search.Value.PhysicsInteraction != null && search.Value.PhysicsInteraction != currentBlock.PhysicsInteraction)
                            continue;

                        blocks.Add(new BlockSearchResult() { Position = finalPos, Block = currentBlock });
                    }
                    else
                        blocks.Add(new BlockSearchResult() { Position = finalPos, Block = currentBlock });
                }
            }
        }

        return blocks.ToArray();
    }

    /// <summary>
    /// Calls OnNearbyUpdate on each of the six face neighbours. The direction passed points from
    /// the neighbour back to the changed block; for example, the block above receives -UnitY.
    /// Neighbours outside the world are skipped.
    /// </summary>
    public void EmitBlockEvent(string eventType, Vector3i position, Block block)
    {
        if (GetBlock(position + Vector3i.UnitY, out Block? topBlock) && topBlock != null)
            topBlock.OnNearbyUpdate(position + Vector3i.UnitY, block, -Vector3i.UnitY, eventType);
        if (GetBlock(position - Vector3i.UnitY, out Block? bottomBlock) && bottomBlock != null)
            bottomBlock.OnNearbyUpdate(position - Vector3i.UnitY, block, Vector3i.UnitY, eventType);

        if (GetBlock(position + Vector3i.UnitX, out Block? rightBlock) && rightBlock != null)
            rightBlock.OnNearbyUpdate(position + Vector3i.UnitX, block, -Vector3i.UnitX, eventType);
        if (GetBlock(position - Vector3i.UnitX, out Block? leftBlock) && leftBlock != null)
            leftBlock.OnNearbyUpdate(position - Vector3i.UnitX, block, Vector3i.UnitX, eventType);

        if (GetBlock(position + Vector3i.UnitZ, out Block? frontBlock) && frontBlock != null)
            frontBlock.OnNearbyUpdate(position + Vector3i.UnitZ, block, -Vector3i.UnitZ, eventType);
        if (GetBlock(position - Vector3i.UnitZ, out Block? backBlock) && backBlock != null)
            backBlock.OnNearbyUpdate(position - Vector3i.UnitZ, block, Vector3i.UnitZ, eventType);
    }

    #region Rendering

    public void Render(double timeDelta)
    {
        // A frame longer than 2 s is dropped whole: no time advances, no tick runs and nothing is
        // drawn.
        if (timeDelta > 2.0D)
        {
            Console.WriteLine($"A single frame took {timeDelta} seconds, this is greater than the 2 second frame limit, we are bailing this frame for safety.");
            return;
        }

        // This branch handles the request recorded by SaveAndExit. The world is saved and the
        // chunk meshes freed, and then the instance is dropped and the main menu shown.
        if (_worldSaveAndExit)
        {
            Save();
            GlobalEvents.OnWorldUnloading(this);

            foreach (var chunk in _chunks)
            {
                if (chunk.PrimaryMesh != null)
                    OpenGLGen.DeleteMesh(chunk.PrimaryMesh);
                if (chunk.CustomMesh != null)
                    OpenGLGen.DeleteMesh(chunk.CustomMesh);
            }

            Instance = null;
            UIManager.ShowUIWindow(new MainMenu());
            Input.ChangeCursorLock(false);

            return;
        }

        EntityManager.Update(timeDelta);

        PhysicsEngine?.Update(timeDelta);

        timeSinceLastTick += timeDelta;
        timeSinceLastSave += timeDelta;
        WorldTime += timeDelta;

        // The interval is subtracted rather than the counter reset, so any overshoot counts toward
        // the next autosave.
        if (timeSinceLastSave >= timeBetweenSaves)
        {
            Console.WriteLine($"Autosaving world, interval is: {timeBetweenSaves}");
            
            Save();

            timeSinceLastSave -= timeBetweenSaves;
        }

        // Fixed-step ticking. With 0.05 s this frame and nothing left over, ticks run at 0.05 and
        // 0.03, then stop at 0.01, which carries over. Because the test is a strict greater-than,
        // exactly 0.02 waits for the next frame.
        while (timeSinceLastTick > timeBetweenTicks)
        {
            timeSinceLastTick -= timeBetweenTicks;

            foreach (Chunk chunk in _chunks)
            {
                chunk.Tick(CurrentTick);
            }

            GlobalEvents.OnWorldTick(CurrentTick);
            
            CurrentTick += 1;
        }
        
        // Mesh generation runs after the ticks, so block changes made during this frame's ticks
        // can be meshed.
        _meshGenerator.GenerateProgressive();

        // Wraps the time into [0, 6400) so the float sent to the shader stays small.
        _secondaryChunkMaterial?.Shader.SetFloat("time", (float)(WorldTime % 6400.0D));

        for (int i = 0; i < _chunks.Length; i++)
        {
            // Get Chunk & Don't Render It If The Chunk Isn't Meshed
            var chunk = _chunks[i];
            // Chunks that are not yet ready are skipped completely, and so are their block
            // entities and custom models.
            if (!chunk.ReadyToRender) continue;

            chunk.RenderBlockEntities(timeDelta, WorldTime);
            
            if (chunk.PrimaryMesh != null)
                Renderer.Queue(new(chunk.PrimaryMesh, _primaryChunkMaterial, Matrix4.CreateTranslation(chunk.Position * Chunk.CHUNK_SIZE)));

            if (chunk.CustomMesh != null)
                Renderer.Queue(new(chunk.CustomMesh, _secondaryChunkMaterial, Matrix4.CreateTranslation(chunk.Position * Chunk.CHUNK_SIZE)));

            // Blocks drawn with their own model get a rotation from their stored value. A missing
            // entry reads as 0, which for Cardinal blocks means -90° about Y.
            foreach ((ushort blockIndex, Block block) in chunk.CustomRenderBlocks)
            {
                float xAngle = 0.0f;
                float yAngle = 0.0f;

                if (block.Rotatability == RotationAvailability.Cardinal)
                {
                    chunk.BlockRotations.TryGetValue(blockIndex, out byte rot);

                    switch (rot % 4)
                    {
                        case 0:
                            yAngle = -90.0f;
                            break;
                        case 1:
                            yAngle = 180.0f;
                            break;
                        case 2:
                            yAngle = 90.0f;
                            break;
                        case 3:
                            yAngle = 0.0f;
                            break;
                    }
                }
                else if (block.Rotatability == RotationAvailability.Directional)
                {
                    chunk.BlockRotations.TryGetValue(blockIndex, out byte rot);

                    // rot/4 selects one of six faces; UpdateBlock stores Directional rotations as
                    // multiples of 4.
                    switch (rot / 4)
                    {
                        case 0:
                            xAngle = 0.0f;
                            break;
                        case 1:
                            xAngle = 180.0f;
                            yAngle = 180.0f;
                            break;
                        case 2:
                            xAngle = 90.0f;
                            yAngle = -90.0f;
                            break;
                        case 3:
                            xAngle = -90.0f;
                            yAngle = -90.0f;
                            break;
                        case 4:
                            xAngle = 90.0f;
                            yAngle = 180.0f;
                            break;
                        case 5:
                            xAngle = -90.0f;
                            yAngle = 180.0f;
                            break;
                    }
                }

                // With OpenTK's row-vector order, the X rotation applies first, then the Y
                // rotation, then the move to the block centre, which is the block's corner plus
                // half a unit.
                block.GeneralModel?.QueueRenderables(
                    Matrix4.CreateRotationX(MathHelper.DegreesToRadians(xAngle)) *
                    Matrix4.CreateRotationY(MathHelper.DegreesToRadians(yAngle)) *
                    Matrix4.CreateTranslation(((Vector3)(chunk.IndexToWorld(blockIndex)) + (Vector3.One / 2))));
            }
        }

        // Runs on every frame that is not dropped, after the chunks are queued.
        DroppedItem.StartItemRender(timeDelta);
    }

    #endregion

    #region Meshing

    /// <summary>
    /// Queues a chunk for meshing. Handles everything behind the scenes, from the queueing to the processing.
    /// </summary>
    public void QueueChunkForMeshing(Chunk chunk)
    {
        // Only queues the chunk; GenerateProgressive in Render later builds the meshes.
        _meshGenerator.QueueChunk(chunk);
    }

    #endregion
}
