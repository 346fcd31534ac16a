using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;

namespace VoxelGame.Engine.Physics;

/// <summary>
/// The block a raycast stopped at. Normal is the face the ray entered through, and zero when the
/// ray started inside the block's collider or hit nothing.
/// </summary>
public struct BlockRayHit
{
    public Vector3i BlockPosition;
    public Vector3i Normal;
    public Block Block;

    /// <summary>
    /// Size of the hit face for a unit quad in the XY plane: width and height before the quad is
    /// turned to face along Normal.
    /// </summary>
    public Vector3 HitFaceScale;

    /// <summary>
    /// Centre of the hit face relative to BlockPosition, lifted slightly out along Normal.
    /// </summary>
    public Vector3 HitFaceOffset;
}
