namespace VoxelGame.BaseGame.Blocks
{
    /// <summary>
    /// Implemented by block entities that produce, consume or carry mechanical power.
    /// </summary>
    public interface IMechanicalSystem
    {
        public int GetPowerProduction();
        public int GetPowerConsumption();

        /// <summary>
        /// The power level is fed back to each member on every tick of the energy system.
        /// </summary>
        public void MechanicalPowerTick(float powerLevel); // Can be used to determine speed by rotation or force for moving.
    }

}
