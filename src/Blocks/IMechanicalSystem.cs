using OpenTK.Mathematics;
using VoxelGame.Chunks;

namespace VoxelGame.Blocks
{
    /// <summary>
    /// An extension to the Block interface, allowing a block to be branded as a producer or non-producer
    /// </summary>
    public interface IMechanicalSystem
    {
        /// <summary>
        /// How much energy this block produces while being powered
        /// </summary>
        /// <returns>An integer more than or equal to 0</returns>
        public int GetPowerProduction();

        /// <summary>
        /// How much energy this block consumes while being powered
        /// </summary>
        /// <returns>An integer more than or equal to 0</returns>
        public int GetPowerConsumption();

        /// <summary>
        /// Method that's used to alert the block that it's been powered.
        /// ENSURE THIS CALLED ONLY ONCE PER TICK
        /// </summary>
        /// <param name="position">Position of the block</param>
        /// <param name="powerLevel">The strength of the energy [0.0-1.0]</param>
        public void MechanicalPowerTick(Vector3i position, float powerLevel);
    }
}
