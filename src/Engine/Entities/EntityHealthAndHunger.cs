/*
 * Keeps an entity's health and hunger as bytes, so each lies from 0 to 255, and both start at
 * their maximum.
 */
namespace VoxelGame.Engine.Entities;

public class EntityHealthAndHunger
{
    public byte Health;
    public byte MaxHealth { get; private set; }
    public byte Hunger;
    public byte MaxHunger { get; private set; }

    public EntityHealthAndHunger(byte maxHealth, byte maxHunger)
    {
        MaxHealth = maxHealth; Health = maxHealth;
        MaxHunger = maxHunger; Hunger = maxHunger;
    }
}
