using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.Engine.Blocks;

/// <summary>
/// Base of every block. BaseContent creates one instance per block type by reflection (so a public
/// parameterless constructor is needed), and that instance stands for the block in every cell that
/// holds it; per-cell state lives in block entities and chunk rotations.
/// </summary>
public abstract class Block
{
    /// <summary>
    /// Shared by every cell of this block type, for rolls such as plant growth.
    /// </summary>
    protected readonly Random _random = new();

    public abstract Identifier Identifier { get; }
    public abstract string DisplayName { get; }

    /// <summary>
    /// Rolled when the block breaks; a rolled identifier that names no item drops nothing.
    /// </summary>
    public virtual LootTable DefaultLootTable { get; protected set; } = new();

    /// <summary>
    /// Null meshes nothing for the block, as for air or blocks drawn only from GeneralModel.
    /// </summary>
    public virtual BlockModel? MeshingModel { get; }
    public virtual MeshModel? GeneralModel { get; protected set; }

    /// <summary>
    /// Block-local box within 0..1 on every axis, for entity collision and placement checks.
    /// </summary>
    public virtual Box3 Collider { get; } = new(Vector3.Zero, Vector3.One);
    public virtual PhysicsInteraction PhysicsInteraction => PhysicsInteraction.InteractableCollidable;
    public virtual RotationAvailability Rotatability => RotationAvailability.None;

    /// <summary>
    /// Asks the world to draw GeneralModel in each cell holding the block.
    /// </summary>
    public virtual bool RequestsAdditionalCustomRender => false;

    /// <summary>
    /// With RequireToolForDrop, loot drops only for an effective tool of at least this hardness.
    /// </summary>
    public virtual Hardness MinimumHardness => Hardness.None;
    public virtual bool RequireToolForDrop { get; protected set; }

    /// <summary>
    /// Whether a crouching player places against the block instead of using it.
    /// </summary>
    public virtual bool ShiftingBlocksInteraction => true;

    /// <summary>
    /// Runs once, after every block is registered and the block textures are loaded.
    /// </summary>
    public virtual void Initialize() { }

    public virtual bool IsEffectiveTool(Vector3i position, ToolType toolType) => false;

    /// <summary>
    /// Seconds to break at a speed multiplier of 1; 0 breaks at once.
    /// </summary>
    public virtual int GetBreakDurability(Vector3i position, ToolType type) => 1;

    public virtual void OnRandomTick(Vector3i position, ulong tick) { }

    /// <summary>
    /// A face neighbour changed; triggerOffset points from this block to it.
    /// </summary>
    public virtual void OnNearbyUpdate(Vector3i position, Block trigger, Vector3i triggerOffset, string triggeredEvent) { }

    /// <summary>
    /// True when the interaction was handled, so the player does not place a block instead.
    /// </summary>
    public virtual bool OnPlayerInteracted(PlayerEntity player, Vector3i position, ToolType heldTool) => false;

    public virtual void OnExternalPlaced(Vector3i position) { }

    public virtual void OnPlayerPlaced(PlayerEntity player, Vector3i position) { }

    /// <summary>
    /// Breaking without a player counts as breaking with no tool and no hardness.
    /// </summary>
    public virtual void OnExternalBroke(Vector3i position) => DropLoot(position, ToolType.None, Hardness.None, false);

    public virtual void OnPlayerBroke(PlayerEntity player, Vector3i position, ToolType tool, Hardness toolHardness) => DropLoot(position, tool, toolHardness, true);

    protected virtual LootTable DetermineLootTable(ToolType toolType, bool wasPlayer) => DefaultLootTable;

    protected BlockEntity? GetBlockEntity(Vector3i position) => BlockManager.GetBlockEntity(position);

    /// <summary>
    /// Rolls the loot table and drops the results at the block centre. A block that requires a tool
    /// drops nothing unless the tool is effective and at least MinimumHardness.
    /// </summary>
    private void DropLoot(Vector3i position, ToolType tool, Hardness toolHardness, bool wasPlayer)
    {
        if (RequireToolForDrop && (!IsEffectiveTool(position, tool) || toolHardness < MinimumHardness))
            return;

        if (!DetermineLootTable(tool, wasPlayer).GetLoot(out Identifier[] items, out byte[] quantities))
            return;

        for (int i = 0; i < items.Length; i++)
        {
            Item? item = ItemManager.GetItemByIdentifier(items[i]);
            if (item != null && quantities[i] > 0)
                DroppedItem.CreateNew(item, quantities[i], position.ToVector3() + Vector3.One / 2, Vector3.UnitY * 0.25f);
        }
    }
}
