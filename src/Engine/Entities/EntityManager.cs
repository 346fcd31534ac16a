/*
 * Keeps every live entity by GUID and maps identifiers to entity types so saved entities can be
 * rebuilt. Initialize fills the type map and hooks world unloading to clear the live set.
 * SaveEntities turns each entity's StateStorage into UTF-8 bytes under its GUID. LoadEntities
 * reverses this: it constructs the type named by the stored identifier with the GUID, loads it,
 * then registers it.
 */
using Newtonsoft.Json;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.UI;
using VoxelGame.BaseGame.Entities;

namespace VoxelGame.Engine.Entities;

public static class EntityManager
{
    private static readonly Dictionary<Guid, Entity> _entities = new();
    private static readonly Dictionary<Identifier, Type> _entityLookup = new();

    /// <summary>
    /// Dictionary.Add throws on a repeated identifier. So calling this twice, or passing a
    /// definition for Engine:DroppedItem, fails.
    /// </summary>
    public static void Initialize(List<EntityDefinition> entities)
    {
        _entityLookup.Add(new Identifier("Engine", "DroppedItem"), typeof(DroppedItem));
        
        foreach (var entity in entities)
        {
            _entityLookup.Add(entity.Identifier, entity.EntityType);
        }
        
        GlobalEvents.OnWorldUnloading += (world) => ExitWorld();
    }
    
    public static void RegisterEntity(Entity entity)
    {
        // Dictionary.Add throws if this GUID is already registered.
        _entities.Add(entity.GUID, entity);
    }
    
    public static void DeregisterEntity(Entity entity)
    {
        _entities.Remove(entity.GUID);
    }

    public static void LoadEntities(WorldSave save)
    {
        foreach (var entitySave in save.Entities)
        {
            StateStorage storage = new StateStorage();
            
            try
            {
                storage.Deserialize(System.Text.Encoding.UTF8.GetString(entitySave.Value));
                storage.GetString("Identifier", out string identifierString);
                Identifier identifier = new Identifier(identifierString);

                // An unknown type, a missing Guid constructor or a failed construction skips only
                // that entity. Any exception is caught below and logged with the stored data.
                if (!_entityLookup.ContainsKey(identifier))
                {
                    Console.WriteLine($"Entity type not found for identifier: {identifierString}, not loading");
                    continue;
                }

                var constructor = _entityLookup[identifier].GetConstructor(new[] { typeof(Guid) });

                if (constructor == null)
                {
                    Console.WriteLine($"Entity type of identifier {identifierString}, does not have a GUID constructor! Not loading");
                    continue;
                }

                Entity? entity = constructor.Invoke([entitySave.Key]) as Entity;

                if (entity == null)
                {
                    Console.WriteLine($"Entity type of identifier {identifierString}, could not be constructed! Not loading");
                    continue;
                }
                
                // Load runs before registration, so an entity whose Load throws is never
                // registered.
                entity.Load(storage);
                RegisterEntity(entity);
            }

            catch (Exception e)
            {
                Console.WriteLine($"Failed to load entity with GUID {entitySave.Key}, Data: {JsonConvert.SerializeObject(storage)}. Exception: {e}");
            }
        }
    }

    public static void SaveEntities(WorldSave save)
    {
        // The map is rebuilt from scratch, so entities that are no longer live are left out of the
        // save.
        save.Entities = new Dictionary<Guid, byte[]>();
        foreach (var entity in _entities.Values)
        {
            StateStorage storage = new StateStorage();
            entity.Save(storage);
            
            save.Entities.Add(entity.GUID, System.Text.Encoding.UTF8.GetBytes(storage.Serialize()));
        }
    }

    public static void Update(double timeDelta)
    {
        // Looping over a copy lets an entity's Update call Destroy, which removes it from
        // _entities, without breaking the loop.
        Entity[] entitiesCopy = _entities.Values.ToArray();
        for (int i = entitiesCopy.Length - 1; i >= 0; i--)
        {
            entitiesCopy[i].Update(timeDelta);
        }
    }

    private static void ExitWorld()
    {
        _entities.Clear();
    }
}
