/*
 * Represents a stack of one item lying in the world as a physics entity that spins, bobs, merges
 * with nearby stacks of the same item and despawns with age. A static set tracks live drops:
 * creation or a successful Load adds to it, pickup and despawn remove from it, and world unload
 * clears it. StartItemRender drives each drop's per-frame Render, which applies drag, merges
 * stacks, queues draw calls and advances TimeSinceDropped. Initialize must run before rendering
 * because it builds the shared fallback mesh and material.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.UI;

namespace VoxelGame.Engine.Items;

public class DroppedItem : Entity
{
    private static readonly HashSet<DroppedItem> _droppedItems = [];
    /// <summary>
    /// One offset per visible copy; a drop draws one, two or three copies, so Render never indexes
    /// past the third.
    /// </summary>
    private static readonly Vector3[] _multiItemOffsets =
    [
        new Vector3(0f, 0.05f, 0f),
        new Vector3(0.075f, 0f, 0.075f),
        new Vector3(-0.075f, 0.1f, -0.075f),
    ];

    private static Mesh _pureItemMesh = null!;
    private static Material _defaultItemMaterial = null!;

    public int Count;

    public Item Item { get; private set; }

    public override bool PhysicsEnabled { get => true; protected set => throw new Exception("Dropped items can not have physics changed!"); }
    public override bool HasGravity => true;
    public override int CollisionRadius => 2;
    public float TimeSinceDropped { get; private set; }

    public override Identifier Identifier { get; } = new("Engine", "DroppedItem");

    public static void Initialize()
    {
        _defaultItemMaterial = new Material("Item Default", Renderer.StandardShader, UISprites.Get(UISpriteID.MissingTexture), UISprites.Get(UISpriteID.Blank), null);
        // Both quads share positions but have opposite normals and reversed winding, one for each
        // side.
        _pureItemMesh = OpenGLGen.UploadMesh([
                new Vertex(new Vector3(-0.3f, 0.0f, 0.0f), new Vector2(0.0f, 1.0f), -Vector3.UnitZ),
                new Vertex(new Vector3(-0.3f, 0.6f, 0.0f), new Vector2(0.0f, 0.0f), -Vector3.UnitZ),
                new Vertex(new Vector3(0.3f, 0.6f, 0.0f), new Vector2(1.0f, 0.0f), -Vector3.UnitZ),
                new Vertex(new Vector3(0.3f, 0.0f, 0.0f), new Vector2(1.0f, 1.0f), -Vector3.UnitZ),
                new Vertex(new Vector3(-0.3f, 0.0f, 0.0f), new Vector2(0.0f, 1.0f), Vector3.UnitZ),
                new Vertex(new Vector3(-0.3f, 0.6f, 0.0f), new Vector2(0.0f, 0.0f), Vector3.UnitZ),
                new Vertex(new Vector3(0.3f, 0.6f, 0.0f), new Vector2(1.0f, 0.0f), Vector3.UnitZ),
                new Vertex(new Vector3(0.3f, 0.0f, 0.0f), new Vector2(1.0f, 1.0f), Vector3.UnitZ)
                ],
                Vertex.Attributes,
                [0, 1, 2,
                 2, 3, 0,
                 4, 7, 6,
                 6, 5, 4],
                _defaultItemMaterial.Shader);

        // Clears the set when a world unloads so drops don't carry over into the next world.
        GlobalEvents.OnWorldUnloading += _ => ExitWorld();
    }

    private static void ExitWorld() => _droppedItems.Clear();

    public static int GetDroppedItemCount() => _droppedItems.Count;

    public static DroppedItem CreateNew(Item item, int count, Vector3 position, Vector3 velocity) => new(item, count, position, velocity);

    /// <summary>
    /// Reached through CreateNew; adds the drop to the local set and EntityManager, then starts it.
    /// </summary>
    private DroppedItem(Item item, int count, Vector3 position, Vector3 velocity) : base(Guid.NewGuid())
    {
        Item = item;
        Count = count;
        Position = position;
        Velocity = velocity;

        Collider = new OpenTK.Mathematics.Box3(new Vector3(-0.25f, 0.0f, -0.25f), new Vector3(0.25f, 0.5f, 0.25f));

        _ = _droppedItems.Add(this);
        EntityManager.RegisterEntity(this);
        Start();
    }

    /// <summary>
    /// Used when restoring a saved entity; the drop joins the set only once Load succeeds.
    /// </summary>
    public DroppedItem(Guid guid) : base(guid)
    {
        Collider = new OpenTK.Mathematics.Box3(new Vector3(-0.25f, 0.0f, -0.25f), new Vector3(0.25f, 0.5f, 0.25f));
    }

    public override void Save(VoxelGame.Engine.Blocks.StateStorage storage)
    {
        base.Save(storage);

        storage.SetString("ItemID", Item.Identifier.ToString());
        storage.SetInt("Count", Count);
        storage.SetFloat("Time", TimeSinceDropped);
    }

    public override void Load(VoxelGame.Engine.Blocks.StateStorage storage)
    {
        base.Load(storage);

        bool missingInfo = false;

        if (!storage.GetString("ItemID", out string itemIDString))
        {
            missingInfo = true;
        }
        if (!storage.GetInt("Count", out int count))
        {
            missingInfo = true;
        }
        if (!storage.GetFloat("Time", out float time))
        {
            missingInfo = true;
        }

        // All three fields are read before this check, and any missing one throws instead of
        // leaving a half-loaded drop.
        if (missingInfo)
        {
            throw new Exception("Dropped item failed to load due to missing ItemID, Count, or Time!");
        }

        Item? item = ItemManager.GetItemByIdentifier(new Identifier(itemIDString))!;
        // An identifier that no longer resolves returns early, leaving the drop out of the set so
        // it is never rendered or merged.
        if (item == null)
        {
            return;
        }

        Item = item;
        Count = count;
        TimeSinceDropped = time;
        _ = _droppedItems.Add(this);
        Start();
    }

    public static DroppedItem[] GetDroppedItemsInRange(Vector3 position, float radius, float minimumTime = 0f, Item? itemType = null)
    {
        List<DroppedItem> items = [];
        foreach (DroppedItem droppedItem in _droppedItems)
        {
            if (droppedItem.TimeSinceDropped < minimumTime) { continue; }
            if ((itemType != null && droppedItem.Item != itemType) || Vector3.Distance(droppedItem.Position, position) > radius) { continue; }

            items.Add(droppedItem);
        }

        return [.. items];
    }

    public static void PickupItems(DroppedItem[] pickingUp)
    {
        for (int i = 0; i < pickingUp.Length; i++)
        {
            pickingUp[i].Destroy();
            _ = _droppedItems.Remove(pickingUp[i]);
        }
    }

    public static void StartItemRender(double timeDelta)
    {
        foreach (DroppedItem item in _droppedItems)
        {
            item.Render((float)timeDelta);
        }
    }

    /// <summary>
    /// Ground friction removes min(4·dt, 1) of the velocity, e.g. 40% at dt 0.1 and all of it from
    /// dt 0.25; air drag scales the whole vector, so it slows falling too.
    /// </summary>
    private void Render(float timeDelta)
    {
        // Apply drag
        if (Velocity.Y == 0)
        {
            // If the item has 0 Y velocity, it is on the ground and should friction apply quickly,
            // at most stopping it in a slow frame rather than throwing it back.
            Velocity -= Velocity * MathF.Min(4 * timeDelta, 1);
        }
        else
        {
            // Otherwise, the item is in the air and should stop moving side to side over time.
            Velocity -= Velocity * 0.85f * timeDelta;
        }

        // Merging waits until this drop is older than 1.5 and not full, and only takes same-item
        // drops within 1.2 that are at least 1.5 old.
        if (TimeSinceDropped > 1.5f && Count < Item.MaxStackSize)
        {
            DroppedItem[] nearby = GetDroppedItemsInRange(Position, 1.2f, 1.5f, Item);

            List<DroppedItem> tryPickup = [];

            for (int i = 0; i < nearby.Length; i++)
            {
                if (nearby[i] == this) { continue; }

                // Whole neighbours are absorbed while they fit; each one resets this drop's age to
                // 0, delaying its next merge and restarting its despawn timer, unless the stack
                // just became full.
                if (Count + nearby[i].Count <= Item.MaxStackSize)
                {
                    Count += nearby[i].Count;
                    tryPickup.Add(nearby[i]);
                    if (Count == Item.MaxStackSize) { break; }
                    TimeSinceDropped = 0;
                }
                else
                {
                    // A neighbour that doesn't fit gives only enough to fill this stack, e.g. with
                    // a maximum of 64, 50 here and 20 there moves 14 and leaves 6 behind.
                    int fillAmount = Item.MaxStackSize - Count;
                    nearby[i].Count -= fillAmount;
                    Count += fillAmount;
                    break;
                }
            }
            // Fully absorbed neighbours are destroyed and removed from the set; a partly drained
            // one stays.
            PickupItems([.. tryPickup]);
        }

        if (Item.WorldModel != null)
        {
            // One copy for a single item, three at half the maximum or more, otherwise two; with a
            // maximum of 64, counts 1, 20 and 32 draw 1, 2 and 3 copies.
            int offsetCount = Count > 1 ? (Count * 2 >= Item.MaxStackSize ? 3 : 2) : 1;
            for (int i = 0; i < offsetCount; i++)
            {
                Vector3 offset = _multiItemOffsets[i];
                Matrix4 offsetMatrix = Matrix4.CreateTranslation(offset.X, offset.Y, offset.Z);
                // Offset first, then spin about Y at 80 degrees per unit of age, then move to
                // Position with a bob of (sin(90°·age)+1)/8, between 0 and 0.25 above it.
                Matrix4 modelMatrix = offsetMatrix * Matrix4.CreateRotationY(MathHelper.DegreesToRadians(TimeSinceDropped * 80.0f)) *
                    Matrix4.CreateTranslation(Position.X, (float)(Position.Y + (Math.Sin(MathHelper.DegreesToRadians(TimeSinceDropped * 90.0f)) + 1) / 8d), Position.Z);
                // The item's own offset and scale come before the shared model matrix, so they act
                // in the model's local space.
                Matrix4 itemOffsetMatrix = Matrix4.CreateTranslation(Item.WorldOffset.X, Item.WorldOffset.Y, Item.WorldOffset.Z) * Matrix4.CreateScale(Item.RenderScale);

                Item.WorldModel!.QueueRenderables(itemOffsetMatrix * modelMatrix);
            }
        }
        else
        {
            // Items without a world model draw the two-sided 0.6 by 0.6 quad with the default
            // material.
            Mesh mesh = _pureItemMesh;

            int offsetCount = Count > 1 ? (Count * 2 >= Item.MaxStackSize ? 3 : 2) : 1;
            for (int i = 0; i < offsetCount; i++)
            {
                Vector3 offset = _multiItemOffsets[i];
                Matrix4 offsetMatrix = Matrix4.CreateTranslation(offset.X, offset.Y, offset.Z);
                Matrix4 modelMatrix = offsetMatrix * Matrix4.CreateRotationY(MathHelper.DegreesToRadians(TimeSinceDropped * 80.0f)) *
                    Matrix4.CreateTranslation(Position.X, (float)(Position.Y + (Math.Sin(MathHelper.DegreesToRadians(TimeSinceDropped * 90.0f)) + 1) / 8d), Position.Z);

                Renderer.Queue(new RenderInfo(mesh, _defaultItemMaterial, modelMatrix));
            }
        }

        TimeSinceDropped += timeDelta;
        // Drops older than 600 despawn; merges that reset the age push this back.
        if (TimeSinceDropped > 600)
        {
            _ = _droppedItems.Remove(this);
            Destroy();
        }
    }
}
