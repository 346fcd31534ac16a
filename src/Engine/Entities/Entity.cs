/*
 * Base for objects placed in the world by position and velocity, and saved and restored through
 * StateStorage. Start registers the entity with the physics engine when PhysicsEnabled is true,
 * and Destroy undoes that and removes the entity from EntityManager. Save writes the identifier,
 * GUID and both vectors. Load reads back only the vectors, because EntityManager reads the
 * identifier and passes the GUID to the constructor before Load runs.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Physics;
using VoxelGame.Engine.Blocks;

namespace VoxelGame.Engine.Entities;

public class Entity
{
    public Vector3 Position;
    public Vector3 Velocity;

    public Box3 Collider { get; protected set; }
    public virtual bool PhysicsEnabled { get; protected set; } = false;
    public virtual bool HasGravity { get; } = false;
    
    public Guid GUID { get; }
    public virtual int CollisionRadius { get; } = 1;
    public virtual Identifier Identifier { get; } = new("Unknown", "Unknown");

    /// <summary>
    /// EntityManager.LoadEntities looks for a public constructor that takes only a Guid, so a
    /// subclass needs one to be loadable.
    /// </summary>
    public Entity(Guid guid)
    {
        Position = Vector3.Zero; Velocity = Vector3.Zero;
        GUID = guid;
    }
    
    public virtual void Start()
    {
        if (PhysicsEnabled)
            World.Instance?.PhysicsEngine?.Register(this);
    }

    public virtual void Update(double timeDelta)
    {
        
    }

    public virtual void Destroy()
    {
        // PhysicsEnabled is read again here, so it must hold the value it had at Start for
        // registration and removal to pair up.
        if (PhysicsEnabled)
            World.Instance?.PhysicsEngine?.Deregister(this);
        
        EntityManager.DeregisterEntity(this);
    }

    #region Save

    public virtual void Save(StateStorage storage)
    {
        storage.SetString("Identifier", Identifier.ToString());
        storage.SetGuid("GUID", GUID);
        
        storage.SetFloat("PosX", Position.X);
        storage.SetFloat("PosY", Position.Y);
        storage.SetFloat("PosZ", Position.Z);
        
        storage.SetFloat("VelX", Velocity.X);
        storage.SetFloat("VelY", Velocity.Y);
        storage.SetFloat("VelZ", Velocity.Z);
    }

    public virtual void Load(StateStorage storage)
    {
        storage.GetFloat("PosX", out float posX);
        storage.GetFloat("PosY", out float posY);
        storage.GetFloat("PosZ", out float posZ);
        
        storage.GetFloat("VelX", out float velX);
        storage.GetFloat("VelY", out float velY);
        storage.GetFloat("VelZ", out float velZ);
        
        Position = new Vector3(posX, posY, posZ);
        Velocity = new Vector3(velX, velY, velZ);
    }

    #endregion
}
