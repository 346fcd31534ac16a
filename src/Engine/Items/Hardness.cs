namespace VoxelGame.Engine.Items
{
    /// <summary>
    /// Defines the hardness of a tool. 
    /// Used to define the Minimum Hardness that the block needs. 
    ///
    /// All hardnesses are completely arbitrary and offer different benefits!
    /// Many are better versions of real world metals.
    /// 
    /// Hardnesses are used to determine both minimum hardness, mining time and, 
    /// in later versions, damage of tools.
    /// </summary>
    public enum Hardness : byte
    {
        /// <summary>
        /// Values step by two, which leaves room for intermediate tiers, and they compare as plain
        /// bytes.
        /// </summary>
        None = 0,
        Flint = 2,
        Copper = 4,
        Bronze = 6,
        Iron = 8,
        Steel = 10,
        Titanium = 12
    }
}
