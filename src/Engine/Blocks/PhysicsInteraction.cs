namespace VoxelGame.Engine.Blocks
{
    /// <summary>
    /// PhysicsInteraction controls whether entities can touch and collide with a block.
    /// </summary>
    public enum PhysicsInteraction
    {
        /// <summary>
        /// No physics interaction
        /// </summary>
        None,

        /// <summary>
        /// Entities can interact with it physically but can walk though it.
        /// </summary>
        Interactable,

        /// <summary>
        /// Entities can interact with it physically and can be colliders.
        /// </summary>
        InteractableCollidable
    }
}
