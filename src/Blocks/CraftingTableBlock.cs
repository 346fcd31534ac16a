/*
 * A solid crafting-table block whose interaction handler logs a message and marks the interacting
 * player's crafting table as open.
 */
using VoxelGame.Blocks;
using VoxelGame.Chunks;
using VoxelGame.Entities;
using VoxelGame.Items;
using OpenTK.Mathematics;

namespace VoxelGame.Blocks;

using System;

public class CraftingTableBlock : BaseBlock
{
    public CraftingTableBlock(string name, BlockIDs id, string[] textures) : base(name, id, BlockRenderType.Solid,
        textures)
    {
        // Marks Interacted as the only event this block listens for.
        ListenedEventsMask = BlockEvent.Interacted;
    }

    public override void OnInteracted(Vector3i currentBlockPosition, PlayerEntity player)
    {
        Console.WriteLine("Interacted with crafting table!");
        
        player.CraftingTableOpen = true;
    }
}
