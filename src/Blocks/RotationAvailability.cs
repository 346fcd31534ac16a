namespace VoxelGame.Blocks
{
    /// <summary>
    /// The available rotation availability of a <see cref="BaseBlock"/>
    /// </summary>
    public enum RotationAvailability
    {
        /// <summary>
        /// The block isn't rotatable
        /// </summary>
        None = 0,

        /// <summary>
        /// The block can be rotated along the cardinal directions
        /// </summary>
        Cardinal = 1,

        /// <summary>
        /// The block can be rotated along the direction the player is looking at
        /// </summary>
        Directional = 2,

        /// <summary>
        /// The block can be rotated in every way
        /// </summary>
        All = Cardinal | Directional
    }
}
