/*
 * Physics roles; only InteractableCollidable blocks are checked against entities when placed.
 */
namespace VoxelGame.Blocks;

public enum PhysicsInteraction
{
    None,
    Interactable,
    InteractableCollidable,
}
