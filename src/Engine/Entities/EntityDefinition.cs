/*
 * Pairs an identifier with the entity type that EntityManager.Initialize maps it to when loading
 * saves.
 */
namespace VoxelGame.Engine.Entities;

public class EntityDefinition
{
    public Identifier Identifier;
    public Type EntityType;

    public EntityDefinition(Identifier identifier, System.Type entityType)
    {
        this.Identifier = identifier;
        EntityType = entityType;
    }
}
