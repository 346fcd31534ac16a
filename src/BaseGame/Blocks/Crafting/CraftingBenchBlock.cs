/*
 * The base for crafting bench blocks. A subclass supplies a crafting station identifier and a
 * sprite at construction. Any player interaction then opens a CraftingBenchMenu for that station,
 * and the interaction is reported as handled.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.BaseGame.UIMenus;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;
using VoxelGame.Engine.UI;

namespace VoxelGame.BaseGame.Blocks.Crafting
{
    public abstract class CraftingBenchBlock : Block
    {
        /// <summary>
        /// This is set only by the constructor and identifies which station's recipes the opened
        /// menu uses.
        /// </summary>
        public Engine.Identifier StationType { get; private set; }
        
        private readonly UISpriteID _stationSprite;
        
        protected CraftingBenchBlock(Engine.Identifier stationType, UISpriteID benchSprite)
        {
            _stationSprite = benchSprite;
            StationType = stationType;
        }
        
        /// <summary>
        /// This ignores the held tool and the position and always returns true after creating the
        /// menu.
        /// </summary>
        public override bool OnPlayerInteracted(PlayerEntity player, Vector3i position, ToolType heldTool)
        {
            CraftingBenchMenu.Create(player, StationType, _stationSprite);
            return true;
        }
    }
}
