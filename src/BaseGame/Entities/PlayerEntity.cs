/*
 * Drives the locally controlled player each frame. It turns keyboard and mouse input into camera
 * rotation, horizontal velocity, jumps and crouching, and casts a ray from the camera to break,
 * interact with and place blocks. It also drops and picks up items and draws the HUD and the held
 * item. Update runs HandleMovementAndCamera before HandleBlockRaycast, so the ray starts from the
 * camera position and rotation set this frame, and only then calls base.Update. The hotbar's
 * selected slot picks both the tool used for breaking and the block placed, and breaking progress,
 * the last targeted block and the placement cooldown carry over between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Mathematics;
using VoxelGame.BaseGame.UIMenus;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Physics;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.UI;
using static VoxelGame.Engine.Entities.EntityInventory;

namespace VoxelGame.BaseGame.Entities
{
    public class PlayerEntity : Entity
    {
        #region Player constants/variables

        /// <summary>
        /// This is the renderer's global camera, so the player writes its FOV, rotation and
        /// position directly every frame.
        /// </summary>
        private Camera _camera;
        /// <summary>
        /// Pitch limit in degrees: CameraRotation.X is clamped to ±90 so the view cannot tip past
        /// straight up or straight down.
        /// </summary>
        private const float CAMERA_LIMIT = 90;
        /// <summary>
        /// Degrees of rotation per unit of mouse delta.
        /// </summary>
        private const float MOUSE_SENSITIVITY = 0.1f;
        private const float AIR_CONTROL = 3.5f;
        private const float GROUND_CONTROL = 15f;
        private const float MOVEMENT_SPEED = 4;
        private const float MOVEMENT_SPRINT_MULTIPLIER = 1.35f;
        /// <summary>
        /// Crouching gives 4 × 0.3625 = 1.45 units per second; sprinting gives 4 × 1.35 = 5.4.
        /// </summary>
        private const float MOVEMENT_CROUCH_MULTIPLIER = 0.3625f;
        /// <summary>
        /// Added to the vertical velocity when a jump triggers while grounded.
        /// </summary>
        private const float JUMP_VELOCITY = 8.75f;
        private const float SPRINT_FOV_MULTIPLIER = 1.2f;
        private const float CAMERA_HEIGHT = 1.5f;
        private const float CROUCH_CAMERA_HEIGHT = 1.2f;
        /// <summary>
        /// Seconds before a held Space can jump again; a fresh press of Space ignores this
        /// cooldown.
        /// </summary>
        private const float JUMP_MULTITRIGGER_COOLDOWN = 0.375f;

        /// <summary>
        /// FOV captured from the camera at construction; the sprint multiplier scales it and the
        /// camera eases back to it.
        /// </summary>
        private float _normalFOV;
        private float _currentCameraHeight;
        private float _currentJumpCooldown;
        /// <summary>
        /// True while crouching. It lets a right-click skip the interaction of blocks with
        /// ShiftingBlocksInteraction set and place against them instead.
        /// </summary>
        private bool _interactionBlocked;
        private TextElement _textElement;
        private PlayerHotbarMenu _hotbarMenu;
        /// <summary>
        /// Holds 36 slots; the hotbar menu wraps this same instance, so the selected slot indexes
        /// into it.
        /// </summary>
        public EntityInventory Inventory;

        public override int CollisionRadius
        {
            get
            {
                return 3;
            }
        }

        public override bool HasGravity
        {
            get
            {
                return true;
            }
        }

        public override bool PhysicsEnabled
        {
            get
            {
                return true;
            }
            // Physics is always on for the player, so any attempt to set it throws.
            protected set
            {
                throw new NotSupportedException("Can't set physics enabled on a player yet!");
            }
        }

        public override Identifier Identifier { get; } = new Identifier("Engine", "Player");

        /// <summary>
        /// Euler angles in degrees. X is pitch, clamped to ±CAMERA_LIMIT; Y is yaw, which is never
        /// wrapped here and is reduced modulo 360 only where a facing quadrant is needed.
        /// </summary>
        public Vector2 CameraRotation { get; private set; } = new Vector2(0, 0);
        /// <summary>
        /// This frame's and the previous frame's targeted block; when they differ, breaking
        /// progress is cancelled.
        /// </summary>
        private Vector3i _currentBlockTarget = Vector3i.Zero;
        private Vector3i _lastBlockTarget = Vector3i.Zero;

        #endregion
        #region Constructors
        /// <summary>
        /// Creates a new player at the given position with a fresh Guid and starts it at once.
        /// </summary>
        public PlayerEntity(Vector3 position) : base(Guid.NewGuid())
        {
            this.Position = position;
            CreateCommonProperties();
            Start();
        }

        /// <summary>
        /// Start is not called here; Load calls it after the saved state is applied, so a player
        /// restored from a Guid starts with its stored camera, inventory and slot.
        /// </summary>
        public PlayerEntity(Guid guid) : base(guid)
        {
            CreateCommonProperties();
        }

        private void CreateCommonProperties()
        {
            _camera = Renderer.GlobalCamera;
            _normalFOV = _camera.Fov;
            _currentCameraHeight = CAMERA_HEIGHT;
            // The box is 0.625 wide on X and Z and 1.65 tall with Min.Y at 0, so Position is the
            // bottom centre of the player.
            Collider = new Box3(new Vector3(-0.3125f, 0, -0.3125f), new Vector3(0.3125f, 1.65f, 0.3125f));

            Inventory = new EntityInventory(36);
            _hotbarMenu = new(Inventory);
        }

        #endregion
        #region Load/Save
        /// <summary>
        /// Stores camera angles, inventory contents and the selected hotbar slot after the base
        /// entity state; the slot index is narrowed to a byte.
        /// </summary>
        public override void Save(StateStorage storage)
        {
            base.Save(storage);
            storage.SetFloat("CamX", CameraRotation.X);
            storage.SetFloat("CamY", CameraRotation.Y);
            Inventory.Save(storage);
            storage.SetByte("SlotSelect", (byte)_hotbarMenu.SelectedSlot);
        }

        /// <summary>
        /// Reads back the keys written by Save, then calls Start.
        /// </summary>
        public override void Load(StateStorage storage)
        {
            base.Load(storage);
            storage.GetFloat("CamX", out float x);
            storage.GetFloat("CamY", out float y);
            CameraRotation = new Vector2(x, y);
            Inventory.Load(storage);
            storage.GetByte("SlotSelect", out byte selectSlot);
            _hotbarMenu.SelectedSlot = selectSlot;

            Start();
        }
        #endregion
        #region Update
        public override void Update(double timeDelta)
        {
            // UI elements are submitted again on every update, which is why the title and version
            // text and the crosshair are added here each frame.
            UIManager.AddUIElement(new OutlinedTextElement(new Vector2(25, UIManager.ScreenSize.Y - 40), 0, Color4.White, Color4.Black, 0.125f, Font.DefaultFont, $"{ApplicationDetails.GameName}\n{ApplicationDetails.Version}", 25, TextElement.TextAlignment.TopLeft));

            if (BaseContent.CrosshairTexture != null)
            {
                UIManager.AddUIElement(new ImageElement(UIManager.ScreenSize / 2, Vector2.One * 25, 45, Color4.White, BaseContent.CrosshairTexture));
            }

            // Movement runs first so the raycast below uses the camera position and rotation from
            // this frame.
            HandleMovementAndCamera((float)timeDelta);

            HandleBlockRaycast((float)timeDelta);

            base.Update(timeDelta);

            // With a menu open the hotbar renders with the flag true; E opens the inventory menu
            // only when no menu is already open.
            if (UIManager.IsUIMenuOpen())
            {
                _hotbarMenu.Render((float)timeDelta, true);
            }
            else
            {
                _hotbarMenu.Render((float)timeDelta, false);

                if (Input.KeyDown(OpenTK.Windowing.GraphicsLibraryFramework.Keys.E))
                {
                    PlayerInventoryMenu.Create(this);
                }
            }

            // Q drops from the selected slot: one item, or the whole stack while Left Control is
            // held. The drop spawns 0.3 below eye height and moves with the player's velocity plus
            // 6 along the look direction.
            if (Input.KeyDown(OpenTK.Windowing.GraphicsLibraryFramework.Keys.Q))
            {
                var slot = Inventory.GetSlot(_hotbarMenu.SelectedSlot);

                if (slot.Item is not null && slot.ItemCount > 0)
                {
                    var forwardVector = ForwardVector();
                    // Z is negated to match the camera's look direction, the same flip
                    // HandleBlockRaycast applies before its ray.
                    forwardVector.Z = -forwardVector.Z;
                    var isDropAll = Input.Key(OpenTK.Windowing.GraphicsLibraryFramework.Keys.LeftControl);
                    DroppedItem.CreateNew(slot.Item, isDropAll ? slot.ItemCount : (byte)1, Position + (Vector3.UnitY * (_currentCameraHeight - 0.3f)), Velocity + (forwardVector * 6));

                    slot.ItemCount -= isDropAll ? slot.ItemCount : (byte)1;

                    // Clearing the item at zero keeps an empty slot from still holding an item
                    // type.
                    if (slot.ItemCount == 0)
                    {
                        slot.Item = null;
                    }
                }
            }

            // AddItemToInventory returns how many items did not fit. A drop that fits completely
            // is collected through PickupItems, and a partial fit leaves the drop in the world
            // with the remainder. For example, a drop of 10 with room for 7 returns 3, and the
            // drop keeps 3.
            var droppedItems = DroppedItem.GetDroppedItemsInRange(Position, 1.3f, 0.5f);
            List<DroppedItem> removeItems = new();

            for (int i = 0; i < droppedItems.Length; i++)
            {
                var failedAdd = Inventory.AddItemToInventory(droppedItems[i].Item, droppedItems[i].Count);

                if (failedAdd == 0)
                {
                    removeItems.Add(droppedItems[i]);
                }
                else
                {
                    droppedItems[i].Count = failedAdd;
                }
            }

            DroppedItem.PickupItems(removeItems.ToArray());

            var activeSlot = Inventory.GetSlot(_hotbarMenu.SelectedSlot);

            // The held item is drawn only when the selected slot holds a non-empty item that has a
            // world model.
            if (activeSlot.Item is not null && activeSlot.ItemCount != 0 && activeSlot.Item.WorldModel is not null)
            {
                var activeItem = activeSlot.Item;
                // The swing angle comes from _timeBreaking. Scaled by 5 and wrapped to [0, 1), one
                // swing takes 0.2 seconds of holding and peaks at 35 degrees halfway through, and
                // it stays at 0 while not breaking. Then the hand offset and the render scale
                // apply.
                Matrix4 modelTransformation = Matrix4.CreateRotationX(MathHelper.DegreesToRadians(-EaseSpike(_timeBreaking * 5 % 1f) * 35)) * Matrix4.CreateTranslation(activeItem.HandOffset.X, activeItem.HandOffset.Y, activeItem.HandOffset.Z) * Matrix4.CreateScale(activeItem.RenderScale);
                // OpenTK multiplies row vectors, so the leftmost matrix acts first. The item is
                // placed at (0.45, -0.25, -0.6) relative to the camera, turned by the camera's
                // pitch and yaw, and then moved to the camera position.
                Matrix4 transformationMatrix = Matrix4.CreateTranslation(new Vector3(0.45f, -0.25f, -0.6f)) * Matrix4.CreateRotationX(MathHelper.DegreesToRadians(-CameraRotation.X)) * Matrix4.CreateRotationY(MathHelper.DegreesToRadians(-CameraRotation.Y)) * Matrix4.CreateTranslation(_camera.Position);
                activeItem.WorldModel.QueueRenderables(modelTransformation * transformationMatrix, null);
            }
        }

        // 0 -> 1 -> 0
        private static float EaseSpike(float t)
        {
            // For t = 0.25, EaseIn(0.5) gives 0.25; t = 0.5 gives 1; t = 0.75 flips to 0.25 and
            // also gives 0.25. The curve is symmetric, quadratic on both sides.
            if (t <= 0.5f)
            {
                return EaseIn(t / 0.5f);
            }
            else
            {
                return EaseIn(Flip(t) / 0.5f);
            }
        }

        private static float Flip(float x)
        {
            return 1 - x;
        }

        private static float EaseIn(float t)
        {
            return t * t;
        }

        /// <summary>
        /// Gates repeated placement while the right button is held; breaking does not use it.
        /// </summary>
        private float _autoPlaceBreakCooldown = 0;

        const float AUTO_PLACE_COOLDOWN = 0.25f;

        private float _timeBreaking = 0;
        private float _breakingProgress = 0;
        private float _renderHighlightScaling = 0;
        const bool IS_CREATIVE_MODE = false;

        /// <summary>
        /// Runs once per frame. It finds the block under the crosshair within 6 units, draws its
        /// face highlight, advances or resets breaking, previews a construct and places or
        /// interacts on right-click. The early returns skip the final update of _lastBlockTarget.
        /// </summary>
        private void HandleBlockRaycast(float timeDelta)
        {
            // Without a grabbed cursor no block is targeted, and breaking progress starts over.
            if (Input.GetCursorState() != OpenTK.Windowing.Common.CursorState.Grabbed)
            {
                _breakingProgress = 0;
                return;
            }

            var highlightRotation = Vector3.Zero;
            byte rotation = 0;

            Vector3 forwardVector = ForwardVector();
            forwardVector.Z = -forwardVector.Z;
            // A miss, or a hit that reports a zero face normal, clears breaking, because there is
            // no face to highlight or to place against.
            if (!World.Instance.PhysicsEngine.Raycast(_camera.Position, forwardVector, 6.0f, PhysicsInteraction.None, out BlockRayHit rayHit) || rayHit.Normal == Vector3i.Zero)
            {
                _breakingProgress = 0;
                _timeBreaking = 0;
                return;
            }

            _currentBlockTarget = rayHit.BlockPosition;

            // Cancel breaking if they pick another block.
            if (_lastBlockTarget != _currentBlockTarget || Input.MouseUp(OpenTK.Windowing.GraphicsLibraryFramework.MouseButton.Left))
            {
                _breakingProgress = 0;
                _timeBreaking = 0;

                // Only a new target snaps the highlight back to full size; releasing the button
                // lets it ease back instead.
                if (_lastBlockTarget != _currentBlockTarget)
                {
                    _renderHighlightScaling = 1;
                }
            }

            // Each face normal picks a highlight orientation and a base rotation code that is a
            // multiple of 4. The yaw quadrant below adds 0 to 3, giving codes 0 to 23 that go to
            // the construct and to PlaceBlock.
            if (rayHit.Normal == Vector3i.UnitX)
            {
                highlightRotation = new Vector3(0, 90, 0);
                rotation = 12;
            }
            else if (rayHit.Normal == -Vector3i.UnitX)
            {
                highlightRotation = new Vector3(0, -90, 0);
                rotation = 8;
            }
            else if (rayHit.Normal == Vector3i.UnitY)
            {
                highlightRotation = new Vector3(-90, 0, 0);
                rotation = 0;
            }
            else if (rayHit.Normal == -Vector3i.UnitY)
            {
                highlightRotation = new Vector3(90, 0, 0);
                rotation = 4;
            }
            else if (rayHit.Normal == -Vector3i.UnitZ)
            {
                highlightRotation = new Vector3(0, 180, 0);
                rotation = 16;
            }
            else if (rayHit.Normal == Vector3i.UnitZ)
            {
                rotation = 20;
            }

            // Yaw is shifted by 45 degrees so each quadrant is centred on an axis. For yaw -100: %
            // 360 gives -100, +45 gives -55, wrapping gives 305, and /90 gives 3.39, which the
            // byte cast truncates to 3. For yaw 315: 360 / 90 = 4, which wraps to 0.
            var cameraRotation = CameraRotation.Y;
            cameraRotation %= 360;
            cameraRotation += 45;
            if (cameraRotation < 0)
            {
                cameraRotation += 360;
            }
            cameraRotation /= 90;
            if (cameraRotation >= 4)
                cameraRotation -= 4;
            rotation += (byte)cameraRotation;

            // While left is held the highlight shrinks to 1 - progress. Otherwise it eases back
            // toward 1, at a rate that also scales with the current size, never past 1 in a frame.
            _renderHighlightScaling = Input.Mouse(OpenTK.Windowing.GraphicsLibraryFramework.MouseButton.Left) ? 1 - _breakingProgress : MathHelper.Lerp(_renderHighlightScaling, 1, MathF.Min(_renderHighlightScaling * timeDelta * 20, 1));

            // The highlight is drawn only while the UI is shown and both the highlight mesh and
            // material are loaded. It is scaled by the hit face size times the shrink factor and
            // placed at the block position plus the face offset.
            if (UIManager.UIShown && BaseContent.BlockHighlightMesh != null && BaseContent.BlockHighlightMaterial != null)
            {
                Renderer.Queue(new RenderInfo(BaseContent.BlockHighlightMesh, BaseContent.BlockHighlightMaterial, Matrix4.CreateScale(rayHit.HitFaceScale * _renderHighlightScaling) * Matrix4.CreateRotationY(MathHelper.DegreesToRadians(highlightRotation.Y)) * Matrix4.CreateRotationX(MathHelper.DegreesToRadians(highlightRotation.X)) * Matrix4.CreateTranslation((Vector3)rayHit.BlockPosition + rayHit.HitFaceOffset)));
            }

            if (_autoPlaceBreakCooldown > 0)
            {
                _autoPlaceBreakCooldown -= timeDelta;
            }

            ToolType toolType = ToolType.None;

            Hardness toolHardness = Hardness.None;

            // Tool type and hardness stay None for an empty hand, so breaking then uses the
            // block's bare-hand values.
            var inHand = _hotbarMenu.GetActiveSlot().Item;
            if (inHand != null)
            {
                toolType = inHand.ToolType;
                toolHardness = inHand.ToolHardness;
            }

            // A fresh right-click clears the cooldown so the first placement happens at once;
            // holding the button then repeats every AUTO_PLACE_COOLDOWN seconds.
            if (Input.MouseDown(OpenTK.Windowing.GraphicsLibraryFramework.MouseButton.Right))
            {
                _autoPlaceBreakCooldown = 0;
            }

            if (Input.Mouse(OpenTK.Windowing.GraphicsLibraryFramework.MouseButton.Left))
            {
                var breakDurability = rayHit.Block.GetBreakDurability(rayHit.BlockPosition, toolType);
                // A durability of zero breaks the block in the same frame.
                if (breakDurability == 0)
                {
                    _breakingProgress = 1;
                }

                // The held item's speed multiplier applies only when the block accepts that tool
                // type as effective; otherwise the multiplier is 1.
                var speedMultiplier = rayHit.Block.IsEffectiveTool(rayHit.BlockPosition, toolType) ? (inHand?.EffectiveToolSpeedMultiplier ?? 1) : 1;

                // breakDurability is the time to break at multiplier 1. For example, a durability of 2 with
                // a multiplier of 4 breaks after 0.5 seconds of holding.
                _breakingProgress += timeDelta / breakDurability * speedMultiplier;
                _timeBreaking += timeDelta;

                // Progress starts over after each break, so holding the button goes on to break
                // whatever the ray hits next.
                if (_breakingProgress >= 1)
                {
                    _breakingProgress = 0;
                    BlockManager.BreakBlock(rayHit.BlockPosition, toolType, toolHardness, this);
                }
            }

            // While the held item stands for a construct block, a ghost is drawn at the cell in
            // front of the hit face, and canPlaceHere tells it whether every cell the construct
            // needs is free.
            var blockItem = _hotbarMenu.GetActiveSlot().Item?.RepresentingBlockIdentifier;

            if (blockItem != null)
            {
                var blockToPlace = BlockManager.GetBlockByIdentifier(blockItem.Value);

                // Construct check.
                bool canPlaceHere = true;
                if (blockToPlace is IBlockConstruct placeConstruct)
                {
                    Vector3i[] usedPositions = placeConstruct.GetUsedPositions(rayHit.BlockPosition + rayHit.Normal, rotation);
                    foreach (Vector3i position in usedPositions)
                    {
                        // A cell counts as free only if GetBlock succeeds and returns the default
                        // block; a cell that cannot be read blocks placement.
                        if (!World.Instance.GetBlock(position, out Block? block) || block != BlockManager.GetDefaultBlock())
                        {
                            canPlaceHere = false;
                            break;
                        }
                    }

                    placeConstruct.RenderGhost(rayHit.BlockPosition + rayHit.Normal, rotation, canPlaceHere);
                }
            }

            if (Input.Mouse(OpenTK.Windowing.GraphicsLibraryFramework.MouseButton.Right))
            {
                // Placement is tried on frames after the press, while crouching against a block
                // with ShiftingBlocksInteraction, or when Interact returns false. On the press
                // frame, a block's interaction therefore takes priority over placing.
                if (!Input.MouseDown(OpenTK.Windowing.GraphicsLibraryFramework.MouseButton.Right) || (_interactionBlocked && rayHit.Block.ShiftingBlocksInteraction) || !BlockManager.Interact(rayHit.BlockPosition, this, ToolType.None))
                {
                    if (_autoPlaceBreakCooldown <= 0)
                    {
                        // The cooldown restarts on every attempt, even when nothing is placed.
                        _autoPlaceBreakCooldown = AUTO_PLACE_COOLDOWN;
                        var inventorySlot = _hotbarMenu.GetActiveSlot();
                        var blockItem2 = inventorySlot.Item?.RepresentingBlockIdentifier;
                        if (blockItem2 != null)
                        {
                            var blockToPlace = BlockManager.GetBlockByIdentifier(blockItem2.Value);

                            // Construct check.
                            bool canPlaceHere = true;
                            // The fit check from the preview runs again for the placement itself.
                            if (blockToPlace is IBlockConstruct placeConstruct)
                            {
                                Vector3i[] usedPositions = placeConstruct.GetUsedPositions(rayHit.BlockPosition + rayHit.Normal, rotation);
                                foreach (Vector3i position in usedPositions)
                                {
                                    if (!World.Instance.GetBlock(position, out Block? block) || block != BlockManager.GetDefaultBlock())
                                    {
                                        canPlaceHere = false;
                                        break;
                                    }
                                }
                            }

                            if (canPlaceHere)
                            {
                                if (inventorySlot.ItemCount > 0)
                                {
                                    // One item is used up only when PlaceBlock reports success,
                                    // and the slot is cleared once it reaches zero.
                                    if (BlockManager.PlaceBlock(rayHit.BlockPosition + rayHit.Normal, blockToPlace, rotation, this))
                                    {
                                        inventorySlot.ItemCount--;

                                        if (inventorySlot.ItemCount == 0)
                                            inventorySlot.Item = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached only after a hit, so after a miss the next comparison is against the last
            // block that was hit.
            _lastBlockTarget = _currentBlockTarget;
        }

        /// <summary>
        /// Builds a unit look vector from pitch X and yaw Y: (sin yaw · cos pitch, -sin pitch, cos
        /// yaw · cos pitch). Pitch 0 and yaw 0 give (0, 0, 1), and pitch 90 gives (0, -1, 0), so
        /// positive pitch looks down. Callers negate Z before use.
        /// </summary>
        public Vector3 ForwardVector()
        {
            var eulers = Vector2.Zero;

            eulers.X = MathHelper.DegreesToRadians(CameraRotation.X);
            eulers.Y = MathHelper.DegreesToRadians(CameraRotation.Y);

            return new Vector3((float)MathHelper.Sin(eulers.Y) * (float)MathHelper.Cos(eulers.X), -(float)MathHelper.Sin(eulers.X), (float)MathHelper.Cos(eulers.Y) * (float)MathHelper.Cos(eulers.X));
        }

        private void HandleMovementAndCamera(float timeDelta)
        {
            // Falling below Y -5 moves the player to the horizontal centre of the world at its
            // full height in blocks.
            if (Position.Y < -5)
            {
                Position = new Vector3(World.Instance.Size.X * Chunk.CHUNK_SIZE / 2, World.Instance.Size.Y * Chunk.CHUNK_SIZE, World.Instance.Size.Z * Chunk.CHUNK_SIZE / 2);
            }

            bool canMoveCamera = Input.GetCursorState() == OpenTK.Windowing.Common.CursorState.Grabbed;
            // Movement, camera input, crouch, sprint and jump are all ignored unless the cursor is
            // grabbed. The axis is still in camera-local space here.
            var inputDirection = canMoveCamera ? new Vector3(Input.KeysAsAxis(OpenTK.Windowing.GraphicsLibraryFramework.Keys.D, OpenTK.Windowing.GraphicsLibraryFramework.Keys.A), 0, Input.KeysAsAxis(OpenTK.Windowing.GraphicsLibraryFramework.Keys.S, OpenTK.Windowing.GraphicsLibraryFramework.Keys.W)) : Vector3.Zero;

            var addedCameraRotation = canMoveCamera ? Input.MouseDelta() * MOUSE_SENSITIVITY : Vector2.Zero;

            // Cooldowns.
            if (_currentJumpCooldown > 0)
            {
                _currentJumpCooldown -= timeDelta;
            }

            // Load input states.
            var isCrouching = canMoveCamera && Input.Key(OpenTK.Windowing.GraphicsLibraryFramework.Keys.LeftShift);
            var isSprinting = canMoveCamera && !isCrouching && (Input.Key(OpenTK.Windowing.GraphicsLibraryFramework.Keys.R) || Input.Key(OpenTK.Windowing.GraphicsLibraryFramework.Keys.LeftControl));
            // A press of Space always counts. Holding Space counts only after the cooldown, so a
            // held key jumps again at most every 0.375 seconds once grounded.
            var isJumping = canMoveCamera && (Input.KeyDown(OpenTK.Windowing.GraphicsLibraryFramework.Keys.Space) || (Input.Key(OpenTK.Windowing.GraphicsLibraryFramework.Keys.Space) && _currentJumpCooldown <= 0));
            // A near-zero vertical speed is only a first guess at being on the ground, since it
            // also holds at the top of a jump; the corner rays below refine it.
            var isGrounded = MathHelper.ApproximatelyEquivalent(Velocity.Y, 0, 0.05f);

            // Read by HandleBlockRaycast later in the same Update.
            _interactionBlocked = isCrouching;

            // Collider stuff.
            bool[] cornersHit = new bool[4];
            BlockRayHit[] boxHits = new BlockRayHit[4];

            bool anyCorner = false;

            if (isGrounded)
            {
                // Each bottom corner of the collider casts 0.1 units down. The indices map to
                // corners 0 (Max X, Max Z), 1 (Min X, Max Z), 2 (Max X, Min Z) and 3 (Min X, Min
                // Z).
                cornersHit[0] = World.Instance.PhysicsEngine.Raycast(Position + new Vector3(Collider.Max.X, Collider.Min.Y, Collider.Max.Z), -Vector3.UnitY, 0.1f, PhysicsInteraction.InteractableCollidable, out boxHits[0]);
                cornersHit[1] = World.Instance.PhysicsEngine.Raycast(Position + new Vector3(Collider.Min.X, Collider.Min.Y, Collider.Max.Z), -Vector3.UnitY, 0.1f, PhysicsInteraction.InteractableCollidable, out boxHits[1]);
                cornersHit[2] = World.Instance.PhysicsEngine.Raycast(Position + new Vector3(Collider.Max.X, Collider.Min.Y, Collider.Min.Z), -Vector3.UnitY, 0.1f, PhysicsInteraction.InteractableCollidable, out boxHits[2]);
                cornersHit[3] = World.Instance.PhysicsEngine.Raycast(Position + new Vector3(Collider.Min.X, Collider.Min.Y, Collider.Min.Z), -Vector3.UnitY, 0.1f, PhysicsInteraction.InteractableCollidable, out boxHits[3]);

                // Despite its name, anyCorner is true when at least one corner ray missed, meaning
                // part of the player overhangs an edge.
                anyCorner = !cornersHit[0] || !cornersHit[1] || !cornersHit[2] || !cornersHit[3];

                // Try to descend to the ground if we can, but still function if we can't.
                isGrounded = isGrounded && (cornersHit[0] || cornersHit[1] || cornersHit[2] || cornersHit[3]);
            }

            // Sprinting
            var targetFov = isSprinting ? _normalFOV * SPRINT_FOV_MULTIPLIER : _normalFOV;

            // Below a horizontal speed of 2 the FOV stays normal, so sprinting against a wall does
            // not widen the view.
            if (Velocity.Xz.Length < 2)
            {
                targetFov = _normalFOV;
            }

            // The blend factor is 8 * timeDelta, about 0.13 per frame at 60 frames per second.
            // This eases the FOV in over several frames; capped at 1, a slow frame does not
            // overshoot.
            _camera.Fov = MathHelper.Lerp(_camera.Fov, targetFov, MathF.Min(8 * timeDelta, 1));

            // Movement logic.
            inputDirection = Quaternion.FromEulerAngles(0, MathHelper.DegreesToRadians(-CameraRotation.Y), 0) * inputDirection;
            // Input is rotated by yaw so forward follows the camera, then normalised so a diagonal
            // key pair is no faster than a single key.
            inputDirection.Xz = inputDirection.Xz.Length > 0 ? inputDirection.Xz.Normalized() : Vector2.Zero;
            var targetVelocity = inputDirection * MOVEMENT_SPEED * (isCrouching ? MOVEMENT_CROUCH_MULTIPLIER : isSprinting ? MOVEMENT_SPRINT_MULTIPLIER : 1);
            var controlFactor = isGrounded ? GROUND_CONTROL : AIR_CONTROL;
            // The velocity closes the gap to the target speed proportionally. A factor of 15 on
            // the ground versus 3.5 in the air makes air steering much weaker. A frame closes at
            // most the whole gap, so slow frames do not overshoot and swing ever wider.
            var velocityGoal = (targetVelocity - new Vector3(Velocity.X, 0, Velocity.Z)) * controlFactor;
            // On the ground from rest with a target of 4 at 60 frames per second: the goal is 4 ×
            // 15 = 60, the step is min(1/60, 1/15) = 1/60, so the speed becomes 1. In the air the
            // same frame adds only 4 × 3.5 / 60 ≈ 0.23.
            Velocity.Xz += velocityGoal.Xz * MathF.Min(timeDelta, 1 / controlFactor);

            if (isJumping && isGrounded)
            {
                Velocity.Y += JUMP_VELOCITY;
                _currentJumpCooldown = JUMP_MULTITRIGGER_COOLDOWN;
            }

            // Keep the player from walking off edges while crouching.
            if (isGrounded && isCrouching && anyCorner)
            {
                // The edge guard runs only on the ground while crouching with some corner
                // unsupported; the number of supported corners decides which edges to clamp.
                var cornersHitCount = cornersHit.Where(value => value).Count();

                // End of a wall most likely.
                if (cornersHitCount == 1)
                {
                    // With one corner supported, the player hangs over two sides. Each axis whose
                    // next-frame edge would leave the supporting block's collider is stopped,
                    // keeping the edge 0.02 inside it.
                    if (cornersHit[0])
                    {
                        var boxHitCollider = boxHits[0].Block.Collider.Translated(boxHits[0].BlockPosition);
                        // If we're facing the block towards the -Z direction.
                        if (boxHitCollider.Min.Z + 0.02f >= Position.Z + Collider.Max.Z + Velocity.Z * timeDelta)
                        {
                            Velocity.Z = 0;
                            // For a supporting collider starting at Z 5, Position.Z becomes 5 -
                            // 0.3125 + 0.02 = 4.7075, which leaves the player's Max Z edge at
                            // 5.02.
                            Position.Z = boxHitCollider.Min.Z - Collider.Max.Z + 0.02f;
                        }
                        if (boxHitCollider.Min.X + 0.02f >= Position.X + Collider.Max.X + Velocity.X * timeDelta)
                        {
                            Velocity.X = 0;
                            Position.X = boxHitCollider.Min.X - Collider.Max.X + 0.02f;
                        }
                    }
                    else if (cornersHit[1])
                    {
                        var boxHitCollider = boxHits[1].Block.Collider.Translated(boxHits[1].BlockPosition);
                        if (boxHitCollider.Min.Z + 0.02f >= Position.Z + Collider.Max.Z + Velocity.Z * timeDelta)
                        {
                            Velocity.Z = 0;
                            Position.Z = boxHitCollider.Min.Z - Collider.Max.Z + 0.02f;
                        }
                        // Corner 1 is on the Min X side, so the X test is mirrored and uses the
                        // collider's Max X with the 0.02 margin subtracted.
                        if (boxHitCollider.Max.X - 0.02f <= Position.X + Collider.Min.X + Velocity.X * timeDelta)
                        {
                            Velocity.X = 0;
                            Position.X = boxHitCollider.Max.X - Collider.Min.X - 0.02f;
                        }
                    }
                    else if (cornersHit[2])
                    {
                        var boxHitCollider = boxHits[2].Block.Collider.Translated(boxHits[2].BlockPosition);
                        if (boxHitCollider.Max.Z - 0.02f <= Position.Z + Collider.Min.Z + Velocity.Z * timeDelta)
                        {
                            Velocity.Z = 0;
                            Position.Z = boxHitCollider.Max.Z - Collider.Min.Z - 0.02f;
                        }
                        if (boxHitCollider.Min.X + 0.02f >= Position.X + Collider.Max.X + Velocity.X * timeDelta)
                        {
                            Velocity.X = 0;
                            Position.X = boxHitCollider.Min.X - Collider.Max.X + 0.02f;
                        }
                    }
                    else if (cornersHit[3])
                    {
                        var boxHitCollider = boxHits[3].Block.Collider.Translated(boxHits[3].BlockPosition);
                        if (boxHitCollider.Max.Z - 0.02f <= Position.Z + Collider.Min.Z + Velocity.Z * timeDelta)
                        {
                            Velocity.Z = 0;
                            Position.Z = boxHitCollider.Max.Z - Collider.Min.Z - 0.02f;
                        }
                        if (boxHitCollider.Max.X - 0.02f <= Position.X + Collider.Min.X + Velocity.X * timeDelta)
                        {
                            Velocity.X = 0;
                            Position.X = boxHitCollider.Max.X - Collider.Min.X - 0.02f;
                        }
                    }
                }
                else if (cornersHitCount == 2)
                {
                    // Diagonal pairs (0 and 3, or 1 and 2) fail this test and are not clamped;
                    // only pairs sharing an edge continue.
                    if (cornersHit[0] != cornersHit[3] || cornersHit[1] != cornersHit[2])
                    {
                        if (cornersHit[0] && cornersHit[1])
                        {
                            var boxHitCollider1 = boxHits[0].Block.Collider.Translated(boxHits[0].BlockPosition);
                            var boxHitCollider2 = boxHits[1].Block.Collider.Translated(boxHits[1].BlockPosition);
                            // Of the two supporting blocks, the one whose Min Z is larger is the
                            // one the player would leave first when moving towards -Z, so it sets
                            // the limit. Only Z is clamped, because the supported edge still holds
                            // X.
                            var boxHitCollider = boxHitCollider1.Min.Z > boxHitCollider2.Min.Z ? boxHitCollider1 : boxHitCollider2;
                            if (boxHitCollider.Min.Z + 0.02f >= Position.Z + Collider.Max.Z + Velocity.Z * timeDelta)
                            {
                                Velocity.Z = 0;
                                Position.Z = boxHitCollider.Min.Z - Collider.Max.Z + 0.02f;
                            }
                        }
                        else if (cornersHit[2] && cornersHit[3])
                        {
                            var boxHitCollider1 = boxHits[2].Block.Collider.Translated(boxHits[2].BlockPosition);
                            var boxHitCollider2 = boxHits[3].Block.Collider.Translated(boxHits[3].BlockPosition);
                            // Mirrored for the Min Z side: the smaller Max Z sets the limit.
                            var boxHitCollider = boxHitCollider1.Max.Z < boxHitCollider2.Max.Z ? boxHitCollider1 : boxHitCollider2;
                            if (boxHitCollider.Max.Z - 0.02f <= Position.Z + Collider.Min.Z + Velocity.Z * timeDelta)
                            {
                                Velocity.Z = 0;
                                Position.Z = boxHitCollider.Max.Z - Collider.Min.Z - 0.02f;
                            }
                        }
                        else if (cornersHit[0] && cornersHit[2])
                        {
                            var boxHitCollider1 = boxHits[0].Block.Collider.Translated(boxHits[0].BlockPosition);
                            var boxHitCollider2 = boxHits[2].Block.Collider.Translated(boxHits[2].BlockPosition);
                            var boxHitCollider = boxHitCollider1.Min.X > boxHitCollider2.Min.X ? boxHitCollider1 : boxHitCollider2;
                            if (boxHitCollider.Min.X + 0.02f >= Position.X + Collider.Max.X + Velocity.X * timeDelta)
                            {
                                Velocity.X = 0;
                                Position.X = boxHitCollider.Min.X - Collider.Max.X + 0.02f;
                            }
                        }
                        else if (cornersHit[1] && cornersHit[3])
                        {
                            var boxHitCollider1 = boxHits[1].Block.Collider.Translated(boxHits[1].BlockPosition);
                            var boxHitCollider2 = boxHits[3].Block.Collider.Translated(boxHits[3].BlockPosition);
                            var boxHitCollider = boxHitCollider1.Max.X < boxHitCollider2.Max.X ? boxHitCollider1 : boxHitCollider2;
                            if (boxHitCollider.Max.X - 0.02f <= Position.X + Collider.Min.X + Velocity.X * timeDelta)
                            {
                                Velocity.X = 0;
                                Position.X = boxHitCollider.Max.X - Collider.Min.X - 0.02f;
                            }
                        }
                    }
                }
            }

            // Apply rotation
            CameraRotation = new Vector2(MathHelper.Clamp(addedCameraRotation.Y + CameraRotation.X, -CAMERA_LIMIT, CAMERA_LIMIT), addedCameraRotation.X + CameraRotation.Y);

            // Mouse Y changes pitch and mouse X changes yaw just above; both are converted to
            // radians for the camera quaternion, with roll fixed at zero.
            _camera.Rotation = Quaternion.FromEulerAngles(MathHelper.DegreesToRadians(CameraRotation.X), MathHelper.DegreesToRadians(CameraRotation.Y), 0);

            // The eye height eases between standing and crouching at 10 * timeDelta per frame
            // (at most the whole way) instead of snapping.
            _currentCameraHeight = MathHelper.Lerp(_currentCameraHeight, isCrouching ? CROUCH_CAMERA_HEIGHT : CAMERA_HEIGHT, MathF.Min(10 * timeDelta, 1));

            // The eye sits at the eased height above the feet, which is the start point
            // HandleBlockRaycast uses this frame.
            _camera.Position = Position + (Vector3.UnitY * _currentCameraHeight);
        }
        #endregion
    }
}
