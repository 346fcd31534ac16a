/*
 * Runs the grinder's working state. The constructor registers the machine as a consumer in
 * MechanicalEnergySystem at a rotated input cell. MechanicalPowerTick advances a tick counter
 * while there is power and a matching recipe, and OnDestroyed unregisters the same cell and drops
 * the inventory. Slot 0 holds the input and slot 1 the output; GrinderMenu reads progress and
 * stall state through the getters, and Render draws the held items on top. The tick count is
 * saved, while the stall flag is worked out again on the next power tick.
 */
using System.Diagnostics.CodeAnalysis;
using OpenTK.Mathematics;
using VoxelGame.BaseGame.Entities;
using VoxelGame.BaseGame.UIMenus;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.UI;

namespace VoxelGame.BaseGame.Blocks.Mechanical;

public class GrinderBlockEntity : BlockEntityConstruct, IContainerBlockEntity, IMechanicalSystem, IRenderingBlockEntity
{
    /// <summary>
    /// A grind finishes after 600 powered ticks with a valid recipe. GetGrindingProgress divides by
    /// this, so 150 ticks reads as 0.25.
    /// </summary>
    private const int TicksToGrind = 600;
    /// <summary>
    /// Compared with the power level received each tick; anything below 1 stalls the machine.
    /// </summary>
    private const int MechanicalEnergyNeededPerTick = 1;
    /// <summary>
    /// Counts powered ticks toward the current grind. It resets to 0 when a grind finishes, or when
    /// no recipe or no output room is available.
    /// </summary>
    private int _currentGrindingTicks;
    /// <summary>
    /// Set on each power tick and not saved, so it reads false after loading until the first tick.
    /// </summary>
    private bool _stalled;

    public override Identifier Identifier { get; } = BaseContent.GrinderBlockEntity;

    public string ContainerName { get; } = "Grinder";

    /// <summary>
    /// Two slots: index 0 is the grinding input and index 1 is the output.
    /// </summary>
    public EntityInventory Inventory { get; } = new(2);

    public GrinderBlockEntity(Vector3i blockPosition, byte rotation, Vector3i[] fillerOffsets)
        : base(blockPosition, rotation, fillerOffsets)
    {
        // For rotation 0 the input cell is the back-left upper cell of the footprint, (-1,+1,-1).
        // The other rotations pick the matching cell of their turned layout.
        Vector3i mechanicalEnergyNeeded;
        Vector3i workingPosition;

        switch (rotation % 4)
        {
            case 0:
                mechanicalEnergyNeeded = -Vector3i.UnitX - Vector3i.UnitZ + Vector3i.UnitY;
                break;
            case 1: // X+ east
                mechanicalEnergyNeeded = -Vector3i.UnitZ + Vector3i.UnitX + Vector3i.UnitY;
                break;
            case 2: // Z- south
                mechanicalEnergyNeeded = Vector3i.UnitX + Vector3i.UnitZ + Vector3i.UnitY;
                break;
            case 3: // X- west
                mechanicalEnergyNeeded = Vector3i.UnitZ - Vector3i.UnitX + Vector3i.UnitY;
                break;

            default: throw new NotImplementedException($"Rotation {rotation} not supported by {nameof(GrinderBlockEntity)}!");
        }

        // The second position lies one step further out along the side axis, just outside the
        // footprint; for rotation 0 that is (-2,+1,-1).
        switch (rotation % 4)
        {
            case 0:
                workingPosition = -Vector3i.UnitX*2 - Vector3i.UnitZ + Vector3i.UnitY;
                break;
            case 1: // X+ east
                workingPosition = -Vector3i.UnitZ*2 + Vector3i.UnitX + Vector3i.UnitY;
                break;
            case 2: // Z- south
                workingPosition = Vector3i.UnitX*2 + Vector3i.UnitZ + Vector3i.UnitY;
                break;
            case 3: // X- west
                workingPosition = Vector3i.UnitZ*2 - Vector3i.UnitX + Vector3i.UnitY;
                break;

            default:
                throw new NotImplementedException($"Rotation {rotation} not supported by {nameof(GrinderBlockEntity)}!");
        }

        // The offsets become world cells here. An origin of (10,64,3) at rotation 0 registers the
        // consumer at (9,65,2), with (8,65,2) as the second position.
        MechanicalEnergySystem.AddConsumer(
            mechanicalEnergyNeeded + BlockPosition,
            this,
            workingPosition + BlockPosition);
    }

    public void OpenUI(PlayerEntity player)
    {
        UIManager.ShowUIWindow(new GrinderMenu(player, this));
    }

    public float GetGrindingProgress()
    {
        return _currentGrindingTicks / (float)TicksToGrind;
    }

    public bool GetStalledStatus()
    {
        return _stalled;
    }

    #region BlockEntity
    /// <summary>
    /// The input cell is worked out from Rotation with the same table as the constructor. The two
    /// tables must stay identical, or RemoveConsumer would target a cell that was never registered.
    /// The inventory is then dropped at the block centre with an upward vector of 0.25.
    /// </summary>
    public override void OnDestroyed()
    {
        base.OnDestroyed();

        Vector3i mechanicalEnergyNeeded;
        
        switch (Rotation % 4)
        {
            case 0:
                mechanicalEnergyNeeded = -Vector3i.UnitX - Vector3i.UnitZ + Vector3i.UnitY;
                break;
            case 1: // X+ east
                mechanicalEnergyNeeded = -Vector3i.UnitZ + Vector3i.UnitX + Vector3i.UnitY;
                break;
            case 2: // Z- south
                mechanicalEnergyNeeded = Vector3i.UnitX + Vector3i.UnitZ + Vector3i.UnitY;
                break;
            case 3: // X- west
                mechanicalEnergyNeeded = Vector3i.UnitZ - Vector3i.UnitX + Vector3i.UnitY;
                break;

            default: throw new NotImplementedException($"Rotation {Rotation} not supported by {nameof(GrinderBlockEntity)}!");
        }

        MechanicalEnergySystem.RemoveConsumer(mechanicalEnergyNeeded + BlockPosition);

        Inventory.DropContents(BlockPosition.ToVector3() + Vector3.One/2, Vector3.UnitY * 0.25f);
    }
    #endregion

    #region IMechanicalSystem
    /// <summary>
    /// Each power tick runs in order: stall check, idle check, recipe lookup, output-room check,
    /// then one step of progress.
    /// </summary>
    public void MechanicalPowerTick(float powerLevel)
    {
        // A stalled tick returns before touching the counter, so progress pauses rather than
        // resets.
        if (powerLevel < MechanicalEnergyNeededPerTick)
        {
            _stalled = true;
            return;
        }

        _stalled = false;

        EntityInventory.Slot grindingSlot = Inventory.GetSlot(0);
        // With no grind running and an empty input there is nothing to do, and progress is already
        // 0.
        if (_currentGrindingTicks <= 0)
        {
            if (grindingSlot.ItemCount == 0 || grindingSlot.Item is null)
            {
                return;
            }
        }
        
        CraftingRecipe? recipeOpt = null;

        if (grindingSlot.ItemCount > 0 && grindingSlot.Item is not null)
        {
            // Only recipes at the grinder station with exactly one requirement whose count fits in
            // the input stack qualify, and the first one found is used. Example: with 3 items and
            // recipes needing 2 and 4, only the 2-item recipe matches.
            if (CraftingHelper.GetRecipesForItem(grindingSlot.Item, BaseContent.GrinderCraftingStation, out var recipes))
            {
                var rec = recipes.
                    Where(x => x.Requirements.Length == 1 && x.Requirements[0].Count <= grindingSlot.ItemCount).ToArray();
                if (rec.Length > 0)
                {
                    recipeOpt = rec[0];
                }
            }
        }

        EntityInventory.Slot outputSlot = Inventory.GetSlot(1);

        // Progress resets in three cases: no recipe qualifies (for example the input was taken out
        // mid-grind), the output slot holds a different item, or the output would overflow its
        // stack. Example: 3 more items on a stack of 62 with a maximum of 64 makes 65, so the
        // grind resets.
        if (!recipeOpt.HasValue || 
            (outputSlot.Item is not null && 
             outputSlot.Item != recipeOpt.Value.Output.Item) ||
            recipeOpt.Value.Output.Count + outputSlot.ItemCount > recipeOpt.Value.Output.Item.MaxStackSize)
        {
            _currentGrindingTicks = 0;
            return;
        }

        // start/continue Grinding
        _currentGrindingTicks++;

        // On completion the output item is set and its count added, then the requirement count is
        // taken from the input.
        if (_currentGrindingTicks >= TicksToGrind)
        {
            // Grind Recipe, set output and delete input
            _currentGrindingTicks = 0;

            outputSlot.Item = recipeOpt.Value.Output.Item;
            outputSlot.ItemCount += recipeOpt.Value.Output.Count;

            grindingSlot.ItemCount -= recipeOpt.Value.Requirements[0].Count;
            // An emptied input slot has its item cleared so the idle check above treats it as
            // empty.
            if (grindingSlot.ItemCount <= 0)
            {
                grindingSlot.Item = null;
                grindingSlot.ItemCount = 0;
            }
        }
    }
    #endregion

    #region Saving + Loading
    /// <summary>
    /// The key "GrindingTicks" must match the one read in LoadBlockData. The inventory is written
    /// after the base data and read back in the same order.
    /// </summary>
    public override void SaveBlockData(StateStorage blockStateBuilder)
    {
        base.SaveBlockData(blockStateBuilder);
        Inventory.Save(blockStateBuilder);
        blockStateBuilder.SetInt("GrindingTicks", _currentGrindingTicks);
    }

    public override void LoadBlockData(StateStorage blockStateLoader)
    {
        base.LoadBlockData(blockStateLoader);
        Inventory.Load(blockStateLoader);
        blockStateLoader.GetInt("GrindingTicks", out _currentGrindingTicks);
    }
    #endregion


    /// <summary>
    /// The grinder acts only as a consumer: asking for production throws, and consumption is a
    /// fixed 10.
    /// </summary>
    public int GetPowerProduction()
    {
        throw new NotImplementedException("GrinderBlockEntity doesn't support power production!");
    }

    public int GetPowerConsumption()
    {
        return 10;
    }

    #region IRenderingBlockEntity
    /// <summary>
    /// Each held item is shifted one unit along local Z (output to -1, input to +1). It is then
    /// turned by the same yaw as RenderGhost and lifted to 0.9 above the block base at the cell
    /// centre. Empty slots, and items without a world model, are skipped.
    /// </summary>
    public void Render(double timeDelta, double globalTime)
    {
        EntityInventory.Slot grindingSlot = Inventory.GetSlot(0);

        EntityInventory.Slot outputSlot = Inventory.GetSlot(1);

        float y = 0;

        switch (Rotation % 4)
        {
            case 0: // Z+ north
                y = -90; 
                break;
            case 1: // X+ east
                y = 180;
                break;
            case 2: // Z- south
                y = 90;
                break;
            case 3: // X- west
                y = 0;
                break;
        }

        if (outputSlot.Item is not null && outputSlot.ItemCount > 0)
            outputSlot.Item.WorldModel?.QueueRenderables(
                Matrix4.CreateTranslation(outputSlot.Item.WorldOffset) *
                Matrix4.CreateScale(outputSlot.Item.RenderScale) *
                Matrix4.CreateTranslation(new Vector3(0, 0, 0 - 1)) *
                Matrix4.CreateRotationY(MathHelper.DegreesToRadians(y)) *
                Matrix4.CreateTranslation(BlockPosition.ToVector3() + new Vector3(0.5f, 0.9f, 0.5f)),
                null);

        if (grindingSlot.Item is not null && grindingSlot.ItemCount > 0)
            grindingSlot.Item.WorldModel?.QueueRenderables(
                Matrix4.CreateTranslation(grindingSlot.Item.WorldOffset) *
                Matrix4.CreateScale(grindingSlot.Item.RenderScale) *
                Matrix4.CreateTranslation(new Vector3(0, 0, 0 + 1)) *
                Matrix4.CreateRotationY(MathHelper.DegreesToRadians(y)) *
                Matrix4.CreateTranslation(BlockPosition.ToVector3() + new Vector3(0.5f, 0.9f, 0.5f)), 
                null);
    }
    #endregion
}
