using OpenTK.Mathematics;

namespace VoxelGame.Engine.Blocks;

/// <summary>
/// Per-cell state of a block that is an IBlockEntityProvider. The world creates it when the block
/// is placed (then calls OnCreated) or its chunk loads (then calls LoadBlockData), and calls
/// OnDestroyed before the block is replaced.
/// </summary>
public abstract class BlockEntity(Vector3i blockPosition, byte rotation)
{
    public Vector3i BlockPosition { get; } = blockPosition;
    public byte Rotation { get; } = rotation;

    /// <summary>
    /// Defaults to the entity's type name under the "Engine" mod.
    /// </summary>
    public virtual Identifier Identifier => new("Engine", GetType().Name);

    public virtual void OnCreated() { }

    public virtual void OnDestroyed() { }

    /// <summary>
    /// Chunk.Load reads PosX, PosY and PosZ back to find the block that recreates this entity.
    /// </summary>
    public virtual void SaveBlockData(StateStorage blockStateBuilder)
    {
        blockStateBuilder.SetInt("PosX", BlockPosition.X);
        blockStateBuilder.SetInt("PosY", BlockPosition.Y);
        blockStateBuilder.SetInt("PosZ", BlockPosition.Z);
    }

    /// <summary>
    /// Position and rotation come through the constructor, so the base reads nothing.
    /// </summary>
    public virtual void LoadBlockData(StateStorage blockStateLoader) { }
}
