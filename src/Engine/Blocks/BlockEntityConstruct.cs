using OpenTK.Mathematics;
using VoxelGame.Engine.Chunks;

namespace VoxelGame.Engine.Blocks;

/// <summary>
/// Entity of a block that spans several cells (IBlockConstruct). The origin cell holds the block;
/// while the construct stands each filler cell holds a ConstructFillerBlock, which keeps other
/// blocks out and passes breaking and using on to the origin.
/// </summary>
public abstract class BlockEntityConstruct : BlockEntity
{
    /// <summary>
    /// Filler cell to owning construct, for the loaded world only.
    /// </summary>
    private static readonly Dictionary<Vector3i, BlockEntityConstruct> _constructsByFiller = [];

    static BlockEntityConstruct() => GlobalEvents.OnWorldUnloading += _ => _constructsByFiller.Clear();

    /// <summary>
    /// World positions of the filler cells.
    /// </summary>
    public Vector3i[] FillerPositions { get; }

    /// <param name="fillerOffsets">Cells relative to the block position, the origin left out.</param>
    protected BlockEntityConstruct(Vector3i blockPosition, byte rotation, Vector3i[] fillerOffsets) : base(blockPosition, rotation)
    {
        FillerPositions = fillerOffsets.Select(offset => blockPosition + offset).ToArray();

        // Registered here, not in OnCreated: a construct loaded with its chunk is only constructed,
        // and its filler blocks come back from the save.
        foreach (Vector3i position in FillerPositions)
            _constructsByFiller[position] = this;
    }

    public static BlockEntityConstruct? GetConstruct(Vector3i fillerPosition) => _constructsByFiller.GetValueOrDefault(fillerPosition);

    /// <summary>
    /// Only cells still holding the default block are filled; the player checks them all first.
    /// </summary>
    public override void OnCreated()
    {
        base.OnCreated();

        Block filler = BlockManager.GetBlockByIdentifier(ConstructFillerBlock.FillerIdentifier);
        foreach (Vector3i position in FillerPositions)
            World.Instance!.UpdateBlockIfClear(position, filler);
    }

    /// <summary>
    /// Each filler is unregistered before it is broken, so its break hook finds no construct and
    /// does not break the origin again.
    /// </summary>
    public override void OnDestroyed()
    {
        base.OnDestroyed();

        foreach (Vector3i position in FillerPositions)
        {
            if (GetConstruct(position) != this) continue;

            _constructsByFiller.Remove(position);
            if (BlockManager.GetBlock(position, out Block block) && block is ConstructFillerBlock)
                BlockManager.BreakBlock(position);
        }
    }
}
