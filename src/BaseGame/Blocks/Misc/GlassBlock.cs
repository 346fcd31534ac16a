/*
 * Defines the crude glass block, meshed with the TransparentSelfBlocking render type and the same
 * texture in all three texture entries. It drops its own item, has the pickaxe as its only
 * effective tool and sets RequireToolForDrop.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.BaseGame.Blocks.Misc {
    /// <summary>
    /// Represents the glass block.
    /// </summary>
    public class GlassBlock : Block {
        /// <inheritdoc />
        public override Identifier Identifier { get; } = BaseContent.CrudeGlassBlock;
        
        /// <inheritdoc />
        public override LootTable DefaultLootTable { get; protected set; } = new LootTable().AddEntry(BaseContent.CrudeGlassBlockItem);
        
        /// <inheritdoc />
        public override BlockModel MeshingModel { get; } = new BlockModel(new[] { "./BaseGame/Blocks/Textures/CrudeGlass.png", "./BaseGame/Blocks/Textures/CrudeGlass.png", "./BaseGame/Blocks/Textures/CrudeGlass.png" }, true, BlockRenderType.TransparentSelfBlocking);

        /// <inheritdoc />
        public override string DisplayName => "Crude Glass";

        /// <inheritdoc />
        public override bool RequireToolForDrop => true;

        /// <inheritdoc />
        public override bool IsEffectiveTool(Vector3i position, ToolType toolType) {
            // The pickaxe is the only effective tool type.
            return toolType == ToolType.Pickaxe;
        }

        /// <inheritdoc />
        public override int GetBreakDurability(Vector3i position, ToolType type) {
            // Durability is 2 for every tool and position, lower than the furnace's 6.
            return 2;
        }
    }
}
