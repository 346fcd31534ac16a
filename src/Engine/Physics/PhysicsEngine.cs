using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Entities;

namespace VoxelGame.Engine.Physics;

/// <summary>
/// Moves registered entities through the world's blocks and casts rays against them. Block cell
/// (x, y, z) spans x..x+1 on each axis, and a block's collider is a 0..1 box within its cell.
/// </summary>
public class PhysicsEngine
{
    /// <summary>
    /// Downward acceleration in units per second squared. With the player's jump velocity of 8.75
    /// this gives a jump about 1.37 blocks high.
    /// </summary>
    private const float GRAVITY = 28f;
    /// <summary>
    /// Faces closer than this count as touching, not overlapping, so float rounding after a
    /// landing does not catch an entity on the floor when it walks.
    /// </summary>
    private const float EPSILON = 0.0001f;
    /// <summary>
    /// How far the block highlight sits out from the hit face, so it does not z-fight with it.
    /// </summary>
    private const float HIGHLIGHT_LIFT = 0.01f;

    private readonly World _world;
    private readonly HashSet<Entity> _entities = [];

    public PhysicsEngine(World world)
    {
        _world = world;
    }

    public void Register(Entity entity) => _entities.Add(entity);

    public void Deregister(Entity entity) => _entities.Remove(entity);

    /// <summary>
    /// Applies half the gravity, moves each entity one axis at a time (Y first, so landing is
    /// settled before sliding), then applies the other half unless the fall was blocked. The move
    /// is then exact under gravity, so a jump is as high at any frame rate. An axis that is blocked
    /// stops short of the block and loses its velocity, so a resting entity reads a vertical
    /// velocity of zero.
    /// </summary>
    public void Update(double timeDelta)
    {
        float dt = (float)timeDelta;

        foreach (Entity entity in _entities)
        {
            if (entity.HasGravity)
                entity.Velocity.Y -= GRAVITY * dt / 2;

            for (int axis = 1; axis < 4; axis++)
            {
                int a = axis % 3;
                ref float velocity = ref Axis(ref entity.Velocity, a);
                float delta = velocity * dt;
                if (delta == 0)
                    continue;

                float moved = Sweep(entity.Collider.Translated(entity.Position), a, delta);
                if (moved != delta)
                    velocity = 0;

                Axis(ref entity.Position, a) += moved;
            }

            if (entity.HasGravity && entity.Velocity.Y != 0)
                entity.Velocity.Y -= GRAVITY * dt / 2;
        }
    }

    /// <summary>
    /// Whether any registered entity's collider overlaps the box; touching faces do not count.
    /// </summary>
    public bool CheckIfEntityWithinBounds(Box3 bounds)
    {
        foreach (Entity entity in _entities)
        {
            if (Overlaps(entity.Collider.Translated(entity.Position), bounds, -1))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Walks the grid cells along the ray (Amanatides and Woo) and returns the first block whose
    /// interaction is not None and at least the given one, and whose collider the ray crosses
    /// within maxDistance. None therefore accepts every block but air, InteractableCollidable
    /// only solid ones.
    /// </summary>
    public bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, PhysicsInteraction interaction, out BlockRayHit hit)
    {
        hit = default;

        if (direction.Length == 0)
            return false;
        direction = direction.Normalized();

        Vector3i cell = new((int)MathF.Floor(origin.X), (int)MathF.Floor(origin.Y), (int)MathF.Floor(origin.Z));
        Vector3i step = new(MathF.Sign(direction.X), MathF.Sign(direction.Y), MathF.Sign(direction.Z));
        Vector3 tDelta = Vector3.Zero, tMax = Vector3.Zero;

        for (int a = 0; a < 3; a++)
        {
            float d = Axis(ref direction, a);
            float o = Axis(ref origin, a);
            int c = Axis(ref cell, a);
            Axis(ref tDelta, a) = d == 0 ? float.PositiveInfinity : 1 / MathF.Abs(d);
            // Distance to the first cell boundary on this axis; an origin lying on a boundary
            // while moving down crosses it at once.
            Axis(ref tMax, a) = d > 0 ? (c + 1 - o) / d : d < 0 ? (c - o) / d : float.PositiveInfinity;
        }

        float t = 0;
        while (t <= maxDistance)
        {
            if (_world.GetBlock(cell, out Block? block) && block != null &&
                block.PhysicsInteraction != PhysicsInteraction.None && block.PhysicsInteraction >= interaction &&
                HitCollider(block.Collider, origin - (Vector3)cell, direction, maxDistance, out Vector3i normal))
            {
                hit.BlockPosition = cell;
                hit.Normal = normal;
                hit.Block = block;
                SetHitFace(ref hit, block.Collider);
                return true;
            }

            int next = tMax.X < tMax.Y ? (tMax.X < tMax.Z ? 0 : 2) : (tMax.Y < tMax.Z ? 1 : 2);
            t = Axis(ref tMax, next);
            Axis(ref cell, next) += Axis(ref step, next);
            Axis(ref tMax, next) += Axis(ref tDelta, next);
        }

        return false;
    }

    /// <summary>
    /// Slab test of the ray against a box in the cell's own coordinates. The normal is the face of
    /// the last slab entered, or zero when the origin is already inside the box.
    /// </summary>
    private static bool HitCollider(Box3 box, Vector3 origin, Vector3 direction, float maxDistance, out Vector3i normal)
    {
        normal = Vector3i.Zero;
        Vector3 min = box.Min, max = box.Max;
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        int nearAxis = -1;

        for (int a = 0; a < 3; a++)
        {
            float d = Axis(ref direction, a), o = Axis(ref origin, a);
            if (d == 0)
            {
                if (o < Axis(ref min, a) || o > Axis(ref max, a))
                    return false;
                continue;
            }

            float t1 = (Axis(ref min, a) - o) / d, t2 = (Axis(ref max, a) - o) / d;
            if (MathF.Min(t1, t2) > near)
            {
                near = MathF.Min(t1, t2);
                nearAxis = a;
            }
            far = MathF.Min(far, MathF.Max(t1, t2));
        }

        if (near > far || far < 0 || near > maxDistance)
            return false;

        if (near >= 0 && nearAxis >= 0)
            Axis(ref normal, nearAxis) = -MathF.Sign(Axis(ref direction, nearAxis));

        return true;
    }

    /// <summary>
    /// Fits the unit highlight quad to the collider face named by the normal. The quad is turned
    /// about Y for X faces and about X for Y faces, so its width runs along Z or X and its height
    /// along Y or Z.
    /// </summary>
    private static void SetHitFace(ref BlockRayHit hit, Box3 collider)
    {
        Vector3 size = collider.Max - collider.Min;
        Vector3 centre = (collider.Min + collider.Max) * 0.5f;
        Vector3i n = hit.Normal;

        hit.HitFaceScale = n.X != 0 ? new Vector3(size.Z, size.Y, 1) : n.Y != 0 ? new Vector3(size.X, size.Z, 1) : new Vector3(size.X, size.Y, 1);
        hit.HitFaceOffset = centre + new Vector3(n.X * (size.X / 2 + HIGHLIGHT_LIFT), n.Y * (size.Y / 2 + HIGHLIGHT_LIFT), n.Z * (size.Z / 2 + HIGHLIGHT_LIFT));
    }

    /// <summary>
    /// Shortens a move along one axis so the box stops at the first collidable block in its path.
    /// Blocks it already overlaps are ignored, so an entity stuck inside one can get out.
    /// </summary>
    private float Sweep(Box3 box, int axis, float delta)
    {
        Vector3 min = box.Min, max = box.Max;
        Vector3 sweptMin = min, sweptMax = max;
        if (delta < 0)
            Axis(ref sweptMin, axis) += delta;
        else
            Axis(ref sweptMax, axis) += delta;

        float boxMin = Axis(ref min, axis), boxMax = Axis(ref max, axis);

        for (int x = (int)MathF.Floor(sweptMin.X); x <= (int)MathF.Floor(sweptMax.X); x++)
        for (int y = (int)MathF.Floor(sweptMin.Y); y <= (int)MathF.Floor(sweptMax.Y); y++)
        for (int z = (int)MathF.Floor(sweptMin.Z); z <= (int)MathF.Floor(sweptMax.Z); z++)
        {
            Vector3i cell = new(x, y, z);
            if (!_world.GetBlock(cell, out Block? block) || block == null || block.PhysicsInteraction != PhysicsInteraction.InteractableCollidable)
                continue;

            Box3 blockBox = block.Collider.Translated((Vector3)cell);
            if (!Overlaps(box, blockBox, axis))
                continue;

            Vector3 blockMin = blockBox.Min, blockMax = blockBox.Max;
            if (delta > 0 && boxMax <= Axis(ref blockMin, axis) + EPSILON)
                delta = MathF.Min(delta, Axis(ref blockMin, axis) - boxMax);
            else if (delta < 0 && boxMin >= Axis(ref blockMax, axis) - EPSILON)
                delta = MathF.Max(delta, Axis(ref blockMax, axis) - boxMin);
        }

        return delta;
    }

    /// <summary>
    /// Overlap on every axis except skipAxis (-1 checks all three).
    /// </summary>
    private static bool Overlaps(Box3 a, Box3 b, int skipAxis)
    {
        Vector3 aMin = a.Min, aMax = a.Max, bMin = b.Min, bMax = b.Max;
        for (int i = 0; i < 3; i++)
        {
            if (i != skipAxis && (Axis(ref aMin, i) >= Axis(ref bMax, i) - EPSILON || Axis(ref aMax, i) <= Axis(ref bMin, i) + EPSILON))
                return false;
        }

        return true;
    }

    private static ref float Axis(ref Vector3 v, int axis) => ref axis == 0 ? ref v.X : ref axis == 1 ? ref v.Y : ref v.Z;

    private static ref int Axis(ref Vector3i v, int axis) => ref axis == 0 ? ref v.X : ref axis == 1 ? ref v.Y : ref v.Z;
}
