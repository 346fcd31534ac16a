namespace VoxelGame.Engine.Blocks
{
    /// <summary>
    /// The types of BlockRenderers that can exist.
    /// </summary>
    public enum BlockRenderType
    {
        /// <summary>
        /// The meshing checks in Dirt and Grass treat only Solid as covering.
        /// </summary>
        NoneBlocking,               // Blocks that don't block anything at all and don't need to be rendered in the world static chunk mesh. Without exception prop blocks.

        Solid,                      // Normal blocks that are solid. Require the mesh to rerender when they update. Cannot be see through! Can be animated, but cannot emit light!

        Transparent,                // Blocks that aren't solid and you can see through. Require the mesh to rerender when they update. Can be animated and can emit light!

        TransparentSelfBlocking,    // Blocks that are transparent, but still block faces of the same RenderType adjacent to it. Require the mesh to rerender when they update. Cannot be animated and cannot emit light! 
    }
    
    /// <summary>
    /// Sway style applied to custom or cross-shaped block models.
    /// </summary>
    public enum CustomOrCrossBlockAnimation
    {
        None,

        Plant,

        Leaves
    }
}
