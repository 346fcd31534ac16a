/*
 * Draws ImGui debug windows every frame from data objects that other engine code hands in through
 * the two setters. GenerateDebugUI is the entry point. F2 toggles a central panel, whose buttons
 * flip flags for the UI window, the lighting window and the ImGui demo. Those windows appear only
 * while the central panel is open. The data objects are kept by reference, so slider and color
 * picker edits write straight into the object the caller passed. The bounds checkbox writes into
 * UIManager.ShowingElementBounds.
 */
using ImGuiNET;
using OpenTK.Mathematics;
using OpenTK.Windowing.GraphicsLibraryFramework;
using VoxelGame.Engine.Items;

namespace VoxelGame.Engine.Rendering.ImGUI;

public static class DebugUI
{
    private static LightingDebugData? _lightingDebugData;
    private static bool _lightingDebugEnabled;
        
    private static UIDebugData? _uiDebugData;
    private static bool _uiDebugEnabled;

    private static bool _centralDebug;
    private static bool _imGuiDemoDebug;

    public static void SetUIDebug(UIDebugData debugData)
    {
        _uiDebugData = debugData;
    }

    public static void SetLightingDebug(LightingDebugData debugData)
    {
        _lightingDebugData = debugData;
    }
    
    public static void GenerateDebugUI()
    {
        if (Input.KeyDown(Keys.F2))
        {
            _centralDebug = !_centralDebug;
        }
        
        // Begin can set _centralDebug to false through its ref argument when the close button is
        // clicked, so whether Begin ran is captured first. End must then be paired with that Begin
        // whatever Begin returns.
        bool panelBegun = _centralDebug;
        if (_centralDebug && ImGui.Begin("Debug Panel", ref _centralDebug))
        {
            if (ImGui.Button(_uiDebugEnabled ? "Disable UI Debug" : "Enable UI Debug"))
            {
                _uiDebugEnabled = !_uiDebugEnabled;
            }

            if (ImGui.Button(_lightingDebugEnabled ? "Disable Lighting Debug" : "Enable Lighting Debug"))
            {
                _lightingDebugEnabled = !_lightingDebugEnabled;
            }
            if (ImGui.Button(_imGuiDemoDebug ? "Disable ImGui Demo" : "Enable ImGui Debug"))
            {
                _imGuiDemoDebug = !_imGuiDemoDebug;
            }
        }
        if (panelBegun) ImGui.End();

        // Closing the central panel hides every sub-window but keeps their flags, so pressing F2
        // again brings back the same set.
        if (!_centralDebug) return;
        GenerateLightingDebug();
        GenerateUIDebug();

        if (_imGuiDemoDebug)
        {
            // Closing the demo window clears _imGuiDemoDebug through the ref argument, which flips
            // the panel button's label.
            ImGui.ShowDemoWindow(ref _imGuiDemoDebug);
        }
    }

    private static void GenerateUIDebug()
    {
        // Nothing is drawn until SetUIDebug has supplied data, even if the flag is on.
        if (_uiDebugData == null || !_uiDebugEnabled) return;
        
        // Closing this window with its X sets _uiDebugEnabled to false. End below is called even
        // when Begin returns false, as ImGui requires.
        if (ImGui.Begin("UI Engine", ref _uiDebugEnabled))
        {
            if (ImGui.CollapsingHeader("Render Stats"))
            {
                ImGui.Text($"UI Elements: {_uiDebugData.UIElementCount}");
                ImGui.Text($"Interactable Inventory Slots: {_uiDebugData.InteractableSlotCount}");
                
                ImGui.Separator();
            }

            ImGui.Text($"UI Menu Open: {_uiDebugData.UIMenuOpen}");
            // A null item means nothing is held, and the count is shown only when an item is.
            ImGui.Text("Currently Held Item: " + (_uiDebugData.HeldItems.Item1 == null ? "N/A" : $"\nIdentifier: {_uiDebugData.HeldItems.Item1.Identifier} | Name: {_uiDebugData.HeldItems.Item1.Name}, Count: {_uiDebugData.HeldItems.Item2}"));

            if (_uiDebugData.HeldItems.Item1 != null)
            {
                // The item's GL texture id is cast to ImGui's texture handle and drawn as a 64 by
                // 64 preview.
                ImGui.Image((nint)_uiDebugData.HeldItems.Item1.SlotRenderTexture.TextureId, new System.Numerics.Vector2(64.0f, 64.0f));
            }
            
            ImGui.Text($"ImGui Blocking Cursor: {_uiDebugData.ImGUIBlockingInput}");
            ImGui.Checkbox("Show Element Bounds", ref UI.UIManager.ShowingElementBounds);
        }
        ImGui.End();
    }

    private static void GenerateLightingDebug()
    {
        if (_lightingDebugData == null || !_lightingDebugEnabled) return;
        
        if (ImGui.Begin("Render Engine", ref _lightingDebugEnabled))
        {
            if (ImGui.CollapsingHeader("Shadow Mapping Buffer"))
            {
                if (_lightingDebugData.ShadowBuffer == null)
                {
                    ImGui.Text("No shadow buffer data available!");
                }
                else
                {
                    // The shadow depth texture is shown as a fixed 256 by 256 square whatever its
                    // real size.
                    ImGui.Image((nint)_lightingDebugData.ShadowBuffer.Depth, new System.Numerics.Vector2(256.0f, 256.0f));
                }
                ImGui.Separator();
            }
            if (ImGui.CollapsingHeader("GBuffer"))
            {
                if (_lightingDebugData.GBuffer == null)
                {
                    ImGui.Text("GBuffer data unavailable");
                }
                else
                {
                    System.Numerics.Vector2 imgageSize = new(UI.UIManager.ScreenSize.X, UI.UIManager.ScreenSize.Y);
                    // Dividing by the longer side and scaling keeps the screen's aspect ratio with
                    // the longest edge at 384. For example, 1920x1080 becomes (1, 0.5625) and then
                    // (384, 216).
                    imgageSize /= MathHelper.Max(imgageSize.X, imgageSize.Y);
                    imgageSize *= 384.0f;
                    
                    ImGui.BeginTable("GBufferTable", 2, ImGuiTableFlags.SizingStretchSame);
                    
                    ImGui.TableNextColumn();
                    ImGui.Text("Normal");
                    // UVs from (0,1) to (1,0) flip the image vertically, because OpenGL textures
                    // start at the bottom row.
                    ImGui.Image((nint)_lightingDebugData.GBuffer.Normals, imgageSize, new System.Numerics.Vector2(0, 1), new System.Numerics.Vector2(1, 0));
                
                    ImGui.TableNextColumn();
                    ImGui.Text("Albedo");
                    ImGui.Image((nint)_lightingDebugData.GBuffer.Albedos, imgageSize, new System.Numerics.Vector2(0, 1), new System.Numerics.Vector2(1, 0));
                
                    ImGui.TableNextRow();

                    ImGui.TableNextColumn();
                    ImGui.Text("Depth");
                    ImGui.Image((nint)_lightingDebugData.GBuffer.Depth, imgageSize, new System.Numerics.Vector2(0, 1), new System.Numerics.Vector2(1, 0));
                    
                    ImGui.TableNextColumn();
                    ImGui.Text("Metallic / Roughness / Occlusion");
                    ImGui.Image((nint)_lightingDebugData.GBuffer.OcclusionRoughnessMetallic, imgageSize, new System.Numerics.Vector2(0, 1), new System.Numerics.Vector2(1, 0));

                    // The table has two columns, so this fifth cell wraps onto a third row by
                    // itself.
                    ImGui.TableNextColumn();
                    ImGui.Text("Position");
                    ImGui.Image((nint)_lightingDebugData.GBuffer.Positions, imgageSize, new System.Numerics.Vector2(0, 1), new System.Numerics.Vector2(1, 0));
                    
                    ImGui.EndTable();
                    ImGui.Separator();
                }
            }
            
            if (ImGui.CollapsingHeader("Lighting"))
            {
                // NoInput blocks typed entry, so the value can only be dragged within 0 to 1.
                ImGui.SliderFloat("Day / Night Cycle", ref _lightingDebugData.DayNightCycle, 0.0f, 1.0f, null, ImGuiSliderFlags.NoInput);
                ImGui.Spacing();
                ImGui.Separator();
                ImGui.Spacing();
                ImGui.BeginTable("GBufferTable", 2);
                    
                ImGui.TableNextColumn();
                // Float shows channels as 0 to 1 values. Picking a color writes into the caller's
                // SunColor field.
                ImGui.ColorPicker3("Sun Color", ref _lightingDebugData.SunColor, ImGuiColorEditFlags.NoInputs | ImGuiColorEditFlags.PickerHueWheel | ImGuiColorEditFlags.Float);
                ImGui.TableNextColumn();
                ImGui.ColorPicker3("Ambient Color", ref _lightingDebugData.AmbientColor, ImGuiColorEditFlags.NoInputs | ImGuiColorEditFlags.PickerHueWheel | ImGuiColorEditFlags.Float);
    
                ImGui.EndTable();
            }
        }
        ImGui.End();
    }
}

/// <summary>
/// These are public fields, not properties, because the ImGui widgets take them by ref. A null
/// buffer makes its header show placeholder text instead of an image.
/// </summary>
public class LightingDebugData
{
    public GBufferInfo? GBuffer;
    public ShadowBufferInfo? ShadowBuffer;
    
    public float DayNightCycle;
    public System.Numerics.Vector3 SunColor;
    public System.Numerics.Vector3 AmbientColor;
}

/// <summary>
/// This is only read here, except that closing the UI window changes nothing in it.
/// </summary>
public class UIDebugData
{
    public int UIElementCount;
    public int InteractableSlotCount;
    
    public bool ImGUIBlockingInput;
    
    public bool UIMenuOpen;
    public (Item? Item, int Count) HeldItems;
}
