/*
 * Base type for things that live in a world. It holds position, velocity and a collider. When
 * PhysicsEnabled is true, Start registers the entity with the world's physics engine and Destroy
 * deregisters it. Start and Destroy are meant to be called as a pair so that registration stays
 * balanced.
 */
using OpenTK.Mathematics;
using VoxelGame.Chunks;

namespace VoxelGame.Entities
{
    public class Entity
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Box3 Collider { get; protected set; }
        public virtual bool PhysicsEnabled { get; protected set; }
        public virtual bool HasGravity { get; }
        protected World EntityWorld { get; }
        public virtual int CollisionRadius { get; } = 1;
        public EntityInventory Inventory;
        public EntityHealthAndHunger HealthAndHunger;

        public Entity(Vector3 position, World world)
        {
            Position = position;
            Velocity = Vector3.Zero;

            EntityWorld = world;
            // The inventory starts with zero slots, and HealthAndHunger is left null here for
            // subclasses or callers to assign.
            Inventory = new(0);
        }

        public virtual void Start()
        {
            if (PhysicsEnabled) EntityWorld.PhysicsEngine.Register(this);
        }

        public virtual void Update(float timeDelta)
        {
        }

        public virtual void Destroy()
        {
            if (PhysicsEnabled) EntityWorld.PhysicsEngine.Deregister(this);
        }
    }
}
