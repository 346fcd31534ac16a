/*
 * Holds the engine's UI state in static members: the per-frame element list, an optional menu
 * being built, the open IUIMenu, the stack held on the cursor and the slots that can be clicked.
 * Callers queue elements with AddUIElement, or with StartMenu, the Menu setters, AddUIElement,
 * EndMenu and FinalizeMenu. Render draws the queue and then clears it, so anything not added again
 * next frame disappears. Initialize must run first, because Render looks up shaders and meshes by
 * name. Slot clicks move items between slots and the held stack, and clicks outside every slot
 * region throw held items into the world.
 */
using ImGuiNET;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.GraphicsLibraryFramework;
using VoxelGame.BaseGame.Entities;
using VoxelGame.Engine.Entities;
using VoxelGame.Engine.Items;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.ImGUI;
using VoxelGame.Engine.Shaders;
using VoxelGame.Engine.UI.Menus;

namespace VoxelGame.Engine.UI;

public static class UIManager {
    private static List<UIElement> _uiElements = new List<UIElement>();
    private static UIMenu? _buildingMenu = null;
    internal static Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
    internal static Dictionary<string, Mesh> Meshes = new Dictionary<string, Mesh>();

    /// <summary>
    /// Filled by AddInteractableSlot and cleared in Render after the open menu has rendered, so
    /// slots must be registered again each frame.
    /// </summary>
    private static readonly List<(EntityInventory.Slot, UIElement)> _interactableSlots = new();
    /// <summary>
    /// The cursor stack as (item, count); DropHeldItem and the merge and place paths set the item
    /// to null when the count reaches zero.
    /// </summary>
    private static (Item?, int) _heldItem = (null, 0);
    private static IUIMenu? _currentlyOpenMenu = null;
    /// <summary>
    /// AddCharacterInput appends to this, and Render resets it to empty at the end of every frame,
    /// including frames where the UI is hidden.
    /// </summary>
    public static string CurrentFrameTextInput { get; private set; } = "";


    public static Vector2 ScreenSize { get; private set; }
    public static bool ShowingElementBounds = false;
    public static bool UIShown = true;


    public struct UIVertex {
        public Vector2 Position;
        public Vector2 UV;

        public UIVertex(Vector2 position, Vector2 uv) {
            Position = position;
            UV = uv;
        }
    }

    /// <summary>
    /// A unit quad centred on the origin, so RenderQuad scales it by Size and places its centre at
    /// the element's position; V is flipped, so y = -0.5 maps to V = 1.
    /// </summary>
    private static readonly UIVertex[] _quadVertices = {
        new(new Vector2(-0.5f, -0.5f), Vector2.UnitY),
        new(new Vector2(-0.5f, 0.5f), Vector2.Zero),
        new(new Vector2(0.5f, 0.5f), Vector2.UnitX),
        new(new Vector2(0.5f, -0.5f), Vector2.One)
    };

    /// <summary>
    /// Two triangles, 0-1-2 and 2-3-0, which give the six indices that RenderQuad draws.
    /// </summary>
    private static uint[] _quadIndicies = {
        0, 1, 2,
        2, 3, 0
    };

    /// <summary>
    /// Each vertex takes 16 bytes: two position floats at offset 0 and two UV floats at offset 8,
    /// in the same field order as UIVertex.
    /// </summary>
    public static VertexAttributes QuadAttributes = new(
        new VertexAttribute("position", 2, VertexAttribPointerType.Float, false, 16, 0),
        new VertexAttribute("uv", 2, VertexAttribPointerType.Float, false, 16, 8));



    /// <summary>
    /// Uploads one quad mesh for each shader key, so both Meshes["Image"] and
    /// Meshes["ImageProgressive"] exist. It then opens the main menu, which unlocks the cursor.
    /// </summary>
    public static void Initialize() {
        Shaders.Add("Image", new Shader("./Engine/Shaders/UI/image.vertex", "./Engine/Shaders/UI/image.frag"));
        Shaders.Add("ImageProgressive", new Shader("./Engine/Shaders/UI/image.vertex", "./Engine/Shaders/UI/imageProgressive.frag"));
        
        foreach (var shader in Shaders) {
            Meshes[shader.Key] = OpenGLGen.UploadMesh(_quadVertices, QuadAttributes, _quadIndicies, shader.Value);
        }
        
        ShowUIWindow(new MainMenu());
    }

    public static void StartMenu() {
        // While a menu is being built, AddUIElement sends elements into it and the Menu setters
        // work; calling this again discards an unfinished menu.
        _buildingMenu = new UIMenu();
    }

    public static void AddInteractableSlot(EntityInventory.Slot slot, UIElement element) {
        _interactableSlots.Add((slot, element));
    }

    /// <summary>
    /// Returns the first registered slot whose element is under the cursor, or (null, null) when
    /// there is none or ImGui has the mouse.
    /// </summary>
    public static (EntityInventory.Slot? Slot, UIElement? UI) GetHoveredSlot() {
        if (ImGui.GetIO().WantCaptureMouse) return (null, null);

        for (int i = 0; i < _interactableSlots.Count; i++) {
            if (_interactableSlots[i].Item2.IsCursorHovering()) return _interactableSlots[i];
        }

        return (null, null);
    }
    
    /// <summary>
    /// Applies the click rules for one frame. slotRegions are the inventory panels: a click over a
    /// panel that misses every slot does nothing, while a click outside all panels throws held
    /// items from the player's position.
    /// </summary>
    public static void HandleStandardSlotLogic(UIElement[] slotRegions, PlayerEntity player) {
        if (ImGui.GetIO().WantCaptureMouse) return;

        var (slot, _) = GetHoveredSlot();
        if (slot == null) {
            for (int i = 0; i < slotRegions.Length; i++) {
                if (slotRegions[i].IsCursorHovering()) return;
            }
            
            
            // The throw adds eight times the forward vector, with its Z negated, to the player's
            // velocity; left drops the whole stack and right drops one item.
            Vector3 throwVelocity = (player.ForwardVector() * 8);
            throwVelocity.Z = -throwVelocity.Z;
            
            if (Input.MouseDown(MouseButton.Left)) UIManager.DropHeldItem(player.Position, player.Velocity + throwVelocity);
            else if (Input.MouseDown(MouseButton.Right)) UIManager.DropHeldItem(player.Position, player.Velocity + throwVelocity, 1);
            
            return;
        }

        
        if (Input.MouseDown(MouseButton.Left)) {
            if (_heldItem.Item1 != null) {
                if (slot.Item == _heldItem.Item1) {
                    // With the same item, a full slot swaps stacks; otherwise the slot fills to
                    // MaxStackSize. With a maximum of 64, slot 50 and held 20 give count 6, so the
                    // slot becomes 64 and 6 stay held; slot 10 and held 20 give -34, so the slot
                    // takes all 20 and ends at 30.
                    if (slot.ItemCount == slot.Item.MaxStackSize) {
                        (slot.Item, _heldItem.Item1) = (_heldItem.Item1, slot.Item);
                        (slot.ItemCount, _heldItem.Item2) = (_heldItem.Item2, slot.ItemCount);
                    } else {
                        int count = slot.ItemCount + _heldItem.Item2 - slot.Item.MaxStackSize;
                        if (count >= 0) {
                            slot.ItemCount = slot.Item.MaxStackSize;
                            _heldItem.Item2 = count;
                        } else {
                            slot.ItemCount += _heldItem.Item2;
                            _heldItem.Item2 = 0;
                        }
                    }

                    if (_heldItem.Item2 == 0) _heldItem.Item1 = null;
                } else {
                    (slot.Item, _heldItem.Item1) = (_heldItem.Item1, slot.Item);
                    (slot.ItemCount, _heldItem.Item2) = (_heldItem.Item2, slot.ItemCount);
                }
            } else {
                // An empty hand picks up the whole slot and empties it; on an empty slot the hand
                // holds (null, 0).
                _heldItem.Item1 = slot.Item;
                _heldItem.Item2 = slot.ItemCount;
                slot.Item = null;
                slot.ItemCount = 0;
            }
        } else if (Input.MouseDown(MouseButton.Right)) {
            if (_heldItem.Item1 != null) {
                // Right click places one item into a matching or empty slot that still has room,
                // and swaps stacks when the items differ.
                if (slot.Item == _heldItem.Item1 || slot.Item == null) {
                    if (slot.ItemCount + 1 <= _heldItem.Item1.MaxStackSize) {
                        _heldItem.Item2--;
                        slot.Item = _heldItem.Item1;
                        slot.ItemCount++;
                        if (_heldItem.Item2 == 0) _heldItem.Item1 = null;
                    }
                } else {
                    (slot.Item, _heldItem.Item1) = (_heldItem.Item1, slot.Item);
                    (slot.ItemCount, _heldItem.Item2) = (_heldItem.Item2, slot.ItemCount);
                }
            } else {
                // An empty hand takes the larger half, rounding up: a slot of 7 keeps 3 and 4 are
                // held; a slot of 1 keeps 0 and is cleared.
                int halfCount = slot.ItemCount / 2;
                _heldItem.Item1 = slot.Item;
                _heldItem.Item2 = slot.ItemCount - halfCount;
                slot.ItemCount = halfCount;
                if (slot.ItemCount == 0) slot.Item = null;
            }
        }
    }

    
    /// <summary>
    /// A null or int.MaxValue maxCount drops the whole stack; otherwise at most maxCount items
    /// drop, so maxCount 1 with 5 held drops one and keeps 4.
    /// </summary>
    public static void DropHeldItem(Vector3 position, Vector3 velocity, int? maxCount = null) {
        if (_heldItem.Item1 == null) return;

        if (maxCount == null || maxCount == int.MaxValue) {
            DroppedItem.CreateNew(_heldItem.Item1, _heldItem.Item2, position, velocity);
            _heldItem.Item2 = 0;
        } else {
            maxCount = maxCount > _heldItem.Item2 ? _heldItem.Item2 : maxCount;
            DroppedItem.CreateNew(_heldItem.Item1, maxCount.Value, position, velocity);
            _heldItem.Item2 -= maxCount.Value;
        }
        
        if (_heldItem.Item2 == 0) _heldItem.Item1 = null;
    }

    public static (Item?, int) GetHeldInfo() {
        return _heldItem;
    }

    /// <summary>
    /// count is a byte, so a stack set here holds at most 255 items.
    /// </summary>
    public static void SetHeldInfo(Item item, byte count) {
        _heldItem.Item1 = item;
        _heldItem.Item2 = count;
    }

    public static void MenuOpacity(float opacity) {
        // Each Menu setter requires StartMenu first and throws otherwise.
        if (_buildingMenu == null) throw new Exception("Menu must be started first!");
        _buildingMenu.Opacity = opacity;
    }

    public static void MenuPosition(Vector2 position, CenterPoint centerPoint = CenterPoint.BottomLeft) {
        if (_buildingMenu == null) throw new Exception("Menu must be started first!");
        _buildingMenu.Position = position;
        _buildingMenu.CenterPoint = centerPoint;
    }

    public static void MenuScale(float scale = 90f) {
        if (_buildingMenu == null) throw new Exception("Menu must be started first!");
        _buildingMenu.Scale = scale;
    }

    public static void MenuBackground(Texture texture, Color4 color, float margin) {
        if (_buildingMenu == null) throw new Exception("Menu must be started first!");
        
        // The centre of the background relative to the menu origin is half the size to the right
        // and half the height below. BottomCenter uses x = 0 and half the height upward; the other
        // centre points keep the default.
        var pos = new Vector2(_buildingMenu.Size.X, -_buildingMenu.Size.Y) / 2;
        switch (_buildingMenu.CenterPoint) {
            case CenterPoint.BottomCenter:
                pos = new Vector2(0, _buildingMenu.Size.Y / 2);
                break;
            case CenterPoint.BottomLeft:
                break;
            case CenterPoint.BottomRight:
                break;
            case CenterPoint.TopLeft:
                break;
            case CenterPoint.TopRight:
                break;
            case CenterPoint.Center:
                break;
            case CenterPoint.LeftCenter:
                break;
            case CenterPoint.TopCenter:
                break;
        }
        
        // The background is inserted at index 0 so it draws behind the others, and it skips
        // AddElement so the extents do not grow. Its size gains margin on each axis, which is
        // margin/2 per side.
        _buildingMenu.Elements.Insert(0, new ImageElement(pos, _buildingMenu.Size + margin * Vector2.One, 0, color, texture));
    }
    
    /// <summary>
    /// Outside a menu, generators such as ButtonElement expand at scale 1 at once; inside a menu
    /// they are stored unexpanded, so FinalizeMenu can expand them after scaling.
    /// </summary>
    public static void AddUIElement(UIElement element) {
        if (_buildingMenu != null) {
            _buildingMenu.AddElement(element);
        } else {
            if (element is IGenerateUIElements generator) {
                UIElement[]? elements = generator.GenerateElements(1f);
                for (int i = 0; i < elements.Length; i++) _uiElements.Add(elements[i]);
            }
            else _uiElements.Add(element);
        }
    }

    /// <summary>
    /// Clears the builder, so later AddUIElement calls go straight to the frame list; the menu's
    /// elements are queued only by FinalizeMenu.
    /// </summary>
    public static UIMenu EndMenu() {
        if (_buildingMenu == null) throw new Exception("Menu must be started first!");
        var menu = _buildingMenu;
        _buildingMenu = null;
        return menu;
    }

    /// <summary>
    /// Complete changes the elements in place, so each call scales and shifts them again before
    /// they are copied into this frame's list.
    /// </summary>
    public static void FinalizeMenu(UIMenu menu) {
        menu.Complete();
        foreach (var uiElement in menu.Elements) {
            if (uiElement is IGenerateUIElements generator) {
                UIElement[]? elements = generator.GenerateElements(menu.Scale);
                for (int i = 0; i < elements.Length; i++) _uiElements.Add(elements[i]);
            } else _uiElements.Add(uiElement);
        }
    }

    
    /// <summary>
    /// Only one menu can be open; an open one is closed before the new one is set and the cursor is
    /// unlocked.
    /// </summary>
    public static void ShowUIWindow(IUIMenu menu) {
        if (_currentlyOpenMenu != null) CloseUIMenu();
        _currentlyOpenMenu = menu;
        Input.ChangeCursorLock(false);
    }
    
    /// <summary>
    /// The field is cleared before Close runs, so a menu that Close opens stays open.
    /// </summary>
    public static void CloseUIMenu() {
        if (_currentlyOpenMenu == null) return;
        var closingMenu = _currentlyOpenMenu;
        _currentlyOpenMenu = null;
        closingMenu.Close();
    }

    public static bool IsUIMenuOpen() {
        return _currentlyOpenMenu != null;
    }
    
    public static void Render(Vector2 screenSize, double timeDelta) {
        // F1 toggles the whole UI; while it is hidden, queued elements, slots and text input are
        // dropped without drawing.
        if (Input.KeyDown(Keys.F1)) UIShown = !UIShown;
        
        if (!UIShown) {
            _interactableSlots.Clear();
            _uiElements.Clear();
            CurrentFrameTextInput = "";
            return;
        }
        
        // Escape opens the escape menu when nothing is open, and closes the open menu only if that
        // menu allows it.
        if (Input.KeyDown(Keys.Escape)) {
            if (_currentlyOpenMenu == null) ShowUIWindow(new EscapeMenu());
            else if (_currentlyOpenMenu.IsEscapeCloseable) CloseUIMenu();
        }
        
        _currentlyOpenMenu?.Render((float)timeDelta);
        
        EntityInventory.Slot.GenerateUI(_heldItem.Item1, _heldItem.Item2, Input.MousePosition(), 90);
        
        DebugUI.SetUIDebug(new UIDebugData { UIElementCount = _uiElements.Count, InteractableSlotCount = _interactableSlots.Count, UIMenuOpen = _currentlyOpenMenu != null, ImGUIBlockingInput = ImGui.GetIO().WantCaptureMouse, HeldItems = (_heldItem.Item1, _heldItem.Item2) });
        _interactableSlots.Clear();
        ScreenSize = screenSize;
        // Depth testing is turned off and alpha blending on for the 2D pass; afterwards blending
        // is turned off and depth testing back on.
        GL.Disable(EnableCap.DepthTest);
        GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
        GL.Enable(EnableCap.Blend);
        
        // Elements draw in list order, so later ones cover earlier ones; Render binds the shader
        // and mesh, and a null shader means nothing is drawn.
        foreach (var uiElement in _uiElements) {
            var s = uiElement.Render();
            if (s == null) continue;
            
            uiElement.RenderQuad(s, screenSize);
        }
        GL.BindVertexArray(0);
        _uiElements.Clear();
        TextElement.CleanupUnusedMeshes();
        
        GL.Disable(EnableCap.Blend);
        GL.Enable(EnableCap.DepthTest);
        
        CurrentFrameTextInput = "";
    }

    /// <summary>
    /// Control characters such as backspace and enter are not added to the text.
    /// </summary>
    public static void AddCharacterInput(char character) {
        if (char.IsControl(character)) return;
        CurrentFrameTextInput += character;
    }
}
