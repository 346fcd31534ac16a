/*
 * Holds one 32×32×32 cube of blocks as a flat array, plus per-index rotations and block entities,
 * and reads and writes them in one binary layout: palette-coded block runs, then rotations, then
 * entity state. Setting IsDirty to true hands the chunk to the world's meshing queue. Either mesh
 * setter marks the chunk ready to render. Tick runs the ticking entities in index order, then
 * gives three pseudo-random blocks a random tick.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.Engine.Chunks;

/// <summary>
/// A cube of blocks of size CHUNK_SIZE 
/// </summary>
/// <param name="pos">The chunk position. Equal to World position divided by CHUNK_SIZE</param>
public class Chunk(Vector3i pos)
{
    #region Constants
    /// <summary>
    /// CHUNK_SIZE_3 is 32768, so every block index fits in the ushort keys used by the dictionaries
    /// below.
    /// </summary>
    public const int CHUNK_SIZE = 32; // how many blocks along each axis of a chunk
    public const int CHUNK_SIZE_2 = CHUNK_SIZE * CHUNK_SIZE;
    public const int CHUNK_SIZE_3 = CHUNK_SIZE_2 * CHUNK_SIZE;

    public const byte CHUNK_SIZE_MINUS_ONE = CHUNK_SIZE - 1;
    /// <summary>
    /// Must equal log2(CHUNK_SIZE), because IndexToWorld's shifts depend on it; changing CHUNK_SIZE
    /// alone would break indexing.
    /// </summary>
    public const byte CHUNK_LOG_SIZE = 5; // power of 2 of CHUNK_SIZE (5 = 32, 6 = 64, 7 = 128) // log2(CHUNK_SIZE)
    public const byte CHUNK_LOG_SIZE_2 = CHUNK_LOG_SIZE + CHUNK_LOG_SIZE; // double of the log
    #endregion

    private bool _isDirty = false;

    /// <summary>
    /// Chunk is marked for updating its mesh.
    /// </summary>
    public bool IsDirty
    {
        get { return _isDirty; }
        set
        {
            // Queues only on a false-to-true change, so repeated dirtying does not enqueue the
            // chunk twice.
            if (value && !_isDirty) // is becoming dirty
            {
                // With no World instance the flag is still stored, but nothing is queued.
                World.Instance?.QueueChunkForMeshing(this);
            }

            _isDirty = value; // saves the value
        }
    }

    public bool ReadyToRender { get; private set; } = false;

    public Mesh PrimaryMesh { get; private set; }
    public Mesh CustomMesh { get; private set; }
    public (ushort index, Block block)[] CustomRenderBlocks { get; private set; } = [];

    /// <summary>
    /// Chunk position in chunk space
    /// </summary>
    public Vector3i Position { get; private set; } = pos;

    /// <summary>
    /// Block Contained in this Chunk
    /// </summary>
    public Block[] Data { get; private set; } = new Block[CHUNK_SIZE_3];

    /// <summary>
    /// Block Directions
    /// </summary>
    public Dictionary<ushort, byte> BlockRotations { get; private set; } = [];
    /// <summary>
    /// Block Entities
    /// </summary>
    public Dictionary<ushort, BlockEntity> BlockEntities { get; private set; } = [];
    public Dictionary<ushort, IRenderingBlockEntity> RenderingBlockEntities { get; private set; } = [];
    public Dictionary<ushort, ITickingBlockEntity> TickingBlockEntities { get; private set; } = [];

    /// <summary>
    /// An entity can be registered in both the rendering and the ticking maps. Dictionary.Add
    /// throws if the index is already taken.
    /// </summary>
    public void AddBlockEntity(ushort index, BlockEntity entity)
    {
        if (entity is IRenderingBlockEntity rbe)
        {
            RenderingBlockEntities.Add(index, rbe);
        }

        if (entity is ITickingBlockEntity tbe)
        {
            TickingBlockEntities.Add(index, tbe);
        }

        BlockEntities.Add(index, entity);
    }

    /// <summary>
    /// The entity argument only decides which maps to clear. Removing a missing index does nothing.
    /// </summary>
    public void DestroyBlockEntity(ushort index, BlockEntity entity)
    {
        if (entity is IRenderingBlockEntity)
        {
            RenderingBlockEntities.Remove(index);
        }

        if (entity is ITickingBlockEntity)
        {
            TickingBlockEntities.Remove(index);
        }

        BlockEntities.Remove(index);
    }

    /// <summary>
    /// Expects the layout Save writes, and must be read in the same order: block runs, then
    /// rotations, then entities.
    /// </summary>
    public void Load(BinaryReader reader)
    {
        int index = 0;

        // setup cache to avoid slow Block Identifier compares
        Dictionary<int, Block> loadingCache = [];

        // Fill Block Data
        while (index < CHUNK_SIZE_3)
        {
            int paletteIndex = reader.Read7BitEncodedInt();

            Block block;
            // A palette index carries its identifier string only the first time it appears,
            // matching Save's isNewBlock.
            if (!loadingCache.TryGetValue(paletteIndex, out block))
            {
                block = BlockManager.GetBlockByIdentifier(new Identifier(reader.ReadString()));
                loadingCache.Add(paletteIndex, block);
            }

            int range = reader.Read7BitEncodedInt();
            // The run is clamped to the remaining slots. For example, with index 32760 and range
            // 20 only 8 blocks are filled.
            for (int count = Math.Min(range, CHUNK_SIZE_3 - index) + index; index < count; index++)
            {
                Data[index] = block;
            }
        }

        if(index != CHUNK_SIZE_3)
        {
            Console.WriteLine($"Loaded chunk, but chunk is missing data! Loaded blocks: {index}. Position: {Position}");
        }

        // Fill Rotation Data
        ushort rotationCount = reader.ReadUInt16();
        for (int i = 0; i < rotationCount; i++)
        {
            BlockRotations.Add(reader.ReadUInt16(), reader.ReadByte());
        }

        // Fill Block Entity Data
        ushort blockEntityCount = reader.ReadUInt16();
        for (int i = 0; i < blockEntityCount; i++)
        {
            StateStorage storage = new();
            storage.Deserialize(reader.ReadString());

            // Saved state without all three position keys is skipped.
            if (storage.GetInt("PosX", out int x) && storage.GetInt("PosY", out int y) && storage.GetInt("PosZ", out int z))
            {
                Vector3i blockPos = new(x, y, z);
                // WorldToIndex masks the coordinates, so only the position inside the chunk
                // matters.
                ushort chunkIndex = (ushort)WorldToIndex(blockPos);

                // State is dropped when the block at that index does not provide entities.
                if(Data[chunkIndex] is IBlockEntityProvider provider)
                {
                    // A block with no stored rotation gets direction 0.
                    BlockRotations.TryGetValue(chunkIndex, out byte direction);
                    BlockEntity blockEntity = provider.CreateBlockEntity(blockPos, direction);
                    blockEntity.LoadBlockData(storage);
                    AddBlockEntity(chunkIndex, blockEntity);
                }
            }
        }

        // Loading always triggers a remesh through the IsDirty setter.
        IsDirty = true;
    }

    public void Save(BinaryWriter writer)
    {
        // Write Block Data
        Dictionary<Block, ushort> saving = new()
        {
            {BlockManager.GetDefaultBlock(), 0 }
        };

        Block cBlock = BlockManager.GetDefaultBlock();
        ushort cBlockIndex = 0;
        int layerStart = 0;

        bool isNewBlock = true;
        for(int i = 0; i < CHUNK_SIZE_3; i++)
        {
            if(cBlock != Data[i])
            {
                int length = i - layerStart;
                writer.Write7BitEncodedInt(cBlockIndex);
                if(isNewBlock)
                    writer.Write(cBlock.Identifier.ToString());
                writer.Write7BitEncodedInt(length);
                layerStart = i;
                cBlock = Data[i];
                // TryAdd succeeds only on a block's first appearance, so palette indices follow
                // first-appearance order and each identifier is written once.
                isNewBlock = saving.TryAdd(cBlock, (ushort)saving.Count);
                cBlockIndex = saving[cBlock];
            }
        }
        // The loop only flushes a run when the block changes, so the last run is written here.
        if(layerStart < CHUNK_SIZE_3)
        {
            writer.Write7BitEncodedInt(cBlockIndex);
            if(isNewBlock)
                writer.Write(cBlock.Identifier.ToString());
            writer.Write7BitEncodedInt(CHUNK_SIZE_3 - layerStart);
        }

        // Write block rotation data
        writer.Write((ushort)BlockRotations.Count);
        foreach(var rotation in BlockRotations)
        {
            writer.Write(rotation.Key);
            writer.Write(rotation.Value);
        }

        // Write block entity data
        writer.Write((ushort)BlockEntities.Count);
        foreach(BlockEntity entity in BlockEntities.Values)
        {
            StateStorage stateStorage = new();
            entity.SaveBlockData(stateStorage);
            // Load rebuilds an entity only if this state contains PosX, PosY and PosZ.
            writer.Write(stateStorage.Serialize());
        }
    }

    public void UpdatePrimaryMesh(Mesh mesh)
    {
        PrimaryMesh = mesh;
        ReadyToRender = true;
    }

    public void UpdateCustomMesh(Mesh mesh)
    {
        CustomMesh = mesh;
        ReadyToRender = true;
    }

    public void UpdateCustomRenderBlocks((ushort index, Block block)[] customRenderBlocks)
    {
        CustomRenderBlocks = customRenderBlocks;
    }
    public void Tick(ulong tick)
    {
        // The entities are sorted by index and copied to an array. This keeps the order
        // deterministic and leaves the dictionary free to change while they tick.
        foreach (ITickingBlockEntity ticking in TickingBlockEntities.OrderBy(x => x.Key).Select(x => x.Value).ToArray())
        {
            ticking.Tick(tick);
        }

        // The seed comes from the tick and the chunk position, so a chunk picks the same blocks on
        // the same tick. The int arithmetic wraps on overflow.
        Random random = new((((int)tick * 31 * 31 + Position.X) * 31 + Position.Y) * 31 + Position.Z);
        for (int i = 0; i < 3; i++)
        {
            // The three picks may repeat an index.
            int index = random.Next(CHUNK_SIZE_3);
            Data[index].OnRandomTick(IndexToWorld(index), tick);
        }
    }

    public void RenderBlockEntities(double timeDelta, double gameTime)
    {
        foreach(IRenderingBlockEntity entity in RenderingBlockEntities.Values)
        {
            entity.Render(timeDelta, gameTime);
        }
    }

    #region Indexing
    /// <summary>
    /// give position of block in the chunk based on the block index in the chunk
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Vector3i IndexToWorld(int index)
    {
        // you can get the mod of an power of 2 number using & that is faster
        // the same is valid for multiples
        int x = index & (CHUNK_SIZE - 1);
        // The layout is x + z*32 + y*1024. For example, index 1057 = 1024 + 32 + 1 gives x=1, y=1,
        // z=1 before the chunk origin is added.
        int y = index >> CHUNK_LOG_SIZE_2;
        int z = index >> CHUNK_LOG_SIZE & (CHUNK_SIZE - 1);

        return new Vector3i(x + Position.X * CHUNK_SIZE, y + Position.Y * CHUNK_SIZE, z + Position.Z * CHUNK_SIZE);
    }

    /// <summary>
    /// Give an index in the chunk array based on the world block position
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static int WorldToIndex(Vector3i blockPos)
    {
        // Masking with 31 keeps only the local part and wraps negatives. For example, (33, -1, 2)
        // gives 1 + 31*1024 + 2*32 = 31809.
        return (blockPos.X & CHUNK_SIZE_MINUS_ONE) + ((blockPos.Y & CHUNK_SIZE_MINUS_ONE) * CHUNK_SIZE_2) + ((blockPos.Z & CHUNK_SIZE_MINUS_ONE) * CHUNK_SIZE);
    }
    #endregion
}
