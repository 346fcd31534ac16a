/*
 * Dropped item stacks live in the world as physics entities with gravity and sit in a static set
 * that counting, saving, range queries and rendering all read. The drop constructor always
 * registers the entity, while the load constructor does so only when the saved item ID resolves.
 * Initialize must run before StartItemRender, which walks a snapshot of the set and calls Render
 * on each item. Render damps velocity, merges nearby stacks of the same item into this one and
 * draws one to three spinning, bobbing quads.
 */
using System.Collections.Generic;
using System.IO;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Chunks;
using VoxelGame.Items;
using VoxelGame.Rendering;
using VoxelGame.Shaders;

namespace VoxelGame.Entities
{

    /// <summary>
    /// The fixed 0.5 by 0.5 collider is set in both constructors.
    /// </summary>
    public class DroppedItem : Entity
    {
        public BaseItem Item { get; private set; }

        /// <summary>
        /// A byte, so a stack can hold at most 255 items whatever the item's maximum.
        /// </summary>
        public byte Count;


        #region Rendering Properties / Data

        private static OpenGLGen.MeshInfo _cubeMesh;
        private static OpenGLGen.MeshInfo _pureItemMesh;
        private static Shader _itemShader;

        public float TimeSinceDropped { get; private set; } = 0;

        /// <summary>
        /// Holds only the registered items; PickupItems takes them out again.
        /// </summary>
        private static HashSet<DroppedItem> _droppedItems = new HashSet<DroppedItem>();

        /// <summary>
        /// Physics is always on; trying to set this throws.
        /// </summary>
        public override bool PhysicsEnabled { get { return true; } protected set { throw new System.Exception("Dropped items can not have physics changed!"); } }
        public override bool HasGravity => true;
        public override int CollisionRadius { get { return 2; } }

        /// <summary>
        /// A 0.6 by 0.6 quad in the z = 0 plane, centred on x with its base at y = 0; the V
        /// coordinate is 1 at the bottom edge.
        /// </summary>
        private static readonly RenderEngine.Vertex[] itemVertices = new RenderEngine.Vertex[]
        {
            new RenderEngine.Vertex(new Vector3(-0.3f, 0, 0), new Vector2(0, 1)),
            new RenderEngine.Vertex(new Vector3(-0.3f, 0.6f, 0), new Vector2(0, 0)),
            new RenderEngine.Vertex(new Vector3(0.3f, 0.6f, 0), new Vector2(1, 0)),
            new RenderEngine.Vertex(new Vector3(0.3f, 0, 0), new Vector2(1, 1)),
            new RenderEngine.Vertex(new Vector3(-0.3f, 0, 0), new Vector2(0, 1)),
            new RenderEngine.Vertex(new Vector3(-0.3f, 0.6f, 0), new Vector2(0, 0)),
            new RenderEngine.Vertex(new Vector3(0.3f, 0.6f, 0), new Vector2(1, 0)),
            new RenderEngine.Vertex(new Vector3(0.3f, 0, 0), new Vector2(1, 1))
        };

        /// <summary>
        /// The second triangle pair reuses the same corners in the opposite winding order, so the
        /// quad has a front face on both sides.
        /// </summary>
        private static readonly uint[] itemIndices = new uint[] { 0, 1, 2, 2, 3, 0, 4, 7, 6, 6, 5, 4 };
        #endregion

        #region Item Static Functions
        /// <summary>
        /// Creates all the required mesh and shader objects for dropped item rendering.
        /// </summary>
        public static void Initialize()
        {
            // Render uses this shader and mesh, so calling it before Initialize fails.
            _itemShader = new Shader("basic.vertex", "basic.frag");
            _pureItemMesh = OpenGLGen.UploadMesh<RenderEngine.Vertex>(itemVertices, RenderEngine.BasicShaderAttributes, itemIndices, _itemShader, BufferUsageHint.StaticDraw);
        }

        public static int GetDroppedItemCount()
        {
            return _droppedItems.Count;
        }

        public static void SaveAllDroppedItems(BinaryWriter writer)
        {
            foreach (DroppedItem item in _droppedItems)
                item.Save(writer);
        }

        #endregion

        #region Constructors / Save / Load
        // Called on drop
        public DroppedItem(BaseItem item, byte count, Vector3 position, Vector3 velocity) : base(position, World.Instance)
        {
            Item = item;
            Count = count;
            this.Velocity = velocity;

            // The collider is 0.5 wide and tall, the same as a loaded item's.
            Collider = new Box3(new Vector3(-0.25f, 0, -0.25f), new Vector3(0.25f, 0.5f, 0.25f));

            _droppedItems.Add(this);
            Start();
        }

        // Called on load
        public DroppedItem(BinaryReader reader) : base(Vector3.Zero, World.Instance)
        {
            // One string is read here, but Save writes two strings before the position.
            reader.ReadString(); // Original instanceOf string
            Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            Velocity = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            Item     = ItemManager.GetItemByID((ItemId)reader.ReadInt32());
            Count    = reader.ReadByte();
            TimeSinceDropped = reader.ReadSingle();

            Collider = new Box3(new Vector3(-0.25f, 0, -0.25f), new Vector3(0.25f, 0.5f, 0.25f));

            // An unknown item ID leaves the entity out of the set, so it is neither drawn nor
            // written by SaveAllDroppedItems.
            if (Item != null)
            {
                _droppedItems.Add(this);
                Start();
            }
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write("DroppedItem"); // Prefixes string
            writer.Write("1");
            writer.Write(Position.X);
            writer.Write(Position.Y);
            writer.Write(Position.Z);
            writer.Write(Velocity.X);
            writer.Write(Velocity.Y);
            writer.Write(Velocity.Z);
            writer.Write((int)Item.ID);
            writer.Write(Count);
            writer.Write(TimeSinceDropped);
        }

        #endregion


        /// <summary>
        /// The result is a copied array, so a caller can remove items from the set while looping
        /// over it; a null itemType matches any item.
        /// </summary>
        public static DroppedItem[] GetDroppedItemsInRange(Vector3 position, float radius, float minimumTime = 0f, BaseItem itemType = null)
        {
            List<DroppedItem> selectedItems = new();

            foreach (DroppedItem item in _droppedItems)
            {
                if (item.TimeSinceDropped >= minimumTime && ((itemType != null) ? (item.Item == itemType) : true) && Vector3.Distance(item.Position, position) <= radius)
                {
                    selectedItems.Add(item);
                }
            }

            return selectedItems.ToArray();
        }

        /// <summary>
        /// After this the items are no longer drawn, saved or returned by range queries.
        /// </summary>
        public static void PickupItems(DroppedItem[] pickingUp)
        {
            for (int i = 0; i < pickingUp.Length; i++)
            {
                pickingUp[i].Destroy();
                _droppedItems.Remove(pickingUp[i]);
            }
        }

        #region Rendering
        public static void StartItemRender(Matrix4 viewProjectionMatrix, float timeDelta)
        {
            _itemShader.Use();
            _itemShader.SetViewMatrix(viewProjectionMatrix);

            GL.ActiveTexture(TextureUnit.Texture0);

            // A copy is iterated because Render can remove merged items from the set, and the
            // Contains check skips items already absorbed earlier in the same pass.
            foreach (DroppedItem item in new List<DroppedItem>(_droppedItems))
            {
                if (_droppedItems.Contains(item))
                    item.Render(timeDelta);
            }

            GL.BindVertexArray(0);
        }

        private static Vector3[] _multiItemOffsets = new Vector3[] { new Vector3(0, 0.025f, 0), new Vector3(0.15f, -0.05f, -0.08f), new Vector3(-0.15f, 0.1f, -0.1f) };

        private void Render(float timeDelta)
        {
            var itemMesh = _pureItemMesh;

            // Velocity shrinks by 4·dt per frame while Y velocity is exactly zero, otherwise by
            // 0.85·dt; at dt = 0.1 it keeps 60% or 91.5% of itself.
            if (Velocity.Y == 0)
                Velocity -= Velocity * 4 * timeDelta;
            else
                Velocity -= Velocity * 0.85f * timeDelta;

            // Only stacks older than 1.5 seconds merge, and only with same-item stacks at least
            // 1.5 seconds old within 1.2 units; the search also returns this item itself, which is
            // skipped.
            if (TimeSinceDropped > 1.5f && Count < Item.MaxStackSize)
            {
                var pickUpItems = GetDroppedItemsInRange(Position, 1.2f, 1.5f, Item);

                List<DroppedItem> pickingUp = new();

                for (int i = 0; i < pickUpItems.Length; i++)
                {
                    if (pickUpItems[i] == this)
                        continue;

                    // The sum is computed as an int, so the comparison cannot overflow the byte. A
                    // stack that fits whole is absorbed and removed.
                    var canAdd = Count + pickUpItems[i].Count <= Item.MaxStackSize;

                    if (canAdd)
                    {
                        Count += pickUpItems[i].Count;
                        pickingUp.Add(pickUpItems[i]);
                        if (Count == Item.MaxStackSize)
                            break;

                        continue;
                    }

                    // Otherwise only the remainder is taken and the other stack stays; with a
                    // maximum of 64, a count of 60 and 10 nearby, this gains 4 and the other keeps
                    // 6.
                    var toAdd = (byte)(Item.MaxStackSize - Count);

                    pickUpItems[i].Count -= toAdd;
                    Count += toAdd;

                    break;
                }

                PickupItems(pickingUp.ToArray());
            }

            GL.BindTexture(TextureTarget.Texture2D, Item.GetSlotRender().Texture);

            GL.BindVertexArray(itemMesh.VAO);

            {
                // With a maximum of 64, one item draws 1 copy, counts 2 to 31 draw 2 and 32 or
                // more draw 3.
                int numToRender = Count > 1 ? Count * 2 >= Item.MaxStackSize ? 3 : 2 : 1;

                for (int i = 0; i < numToRender; i++)
                {
                    Vector3 pos = _multiItemOffsets[i];

                    // The offset is applied before the rotation, so the copies turn with the stack
                    // at 80 degrees per second. The bob, (sin + 1) / 8, keeps the height between 0
                    // and 0.25 above Position.
                    Matrix4 transform =
                        Matrix4.CreateTranslation(pos.X, pos.Y, pos.Z) *
                        Matrix4.CreateRotationY(MathHelper.DegreesToRadians(TimeSinceDropped * 80)) *
                        Matrix4.CreateTranslation(Position.X, (float)(Position.Y + (System.Math.Sin(MathHelper.DegreesToRadians(TimeSinceDropped * 90)) + 1) / 8), Position.Z);

                    _itemShader.SetTransform(transform);

                    GL.DrawElements(PrimitiveType.Triangles, itemMesh.Indicies, DrawElementsType.UnsignedInt, 0);
                }
            }

            // Time advances after drawing, so the first frame draws at time zero.
            TimeSinceDropped += timeDelta;
        }
        #endregion
    }
}
