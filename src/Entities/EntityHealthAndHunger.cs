/*
 * Holds an entity's health and hunger with their caps; both start full, and nothing here clamps
 * the public fields to the maxima.
 */
namespace VoxelGame.Entities
{
    public class EntityHealthAndHunger
    {
        public byte Health;
        public float Hunger;
        public byte MaxHealth { get; private set; }
        public byte MaxHunger { get; private set; }

        public EntityHealthAndHunger(byte maxHealth, byte maxHunger)
        {
            MaxHealth = maxHealth;
            Health = maxHealth;

            MaxHunger = maxHunger;
            Hunger = maxHunger;
        }
    }
}
