/*
 * Runs ImGui for the game's debug UI on OpenGL. The constructor, run with the GL context current,
 * creates and selects an ImGui context, uploads the font atlas and builds the shader and buffers
 * that Render reuses. Each frame, Update polls the window's mouse and keys into ImGui and starts a
 * frame; the game then adds its windows, and Render ends the frame and draws it. WindowResized,
 * PressChar and MouseScroll push window events in between, and sizes stored by WindowResized apply
 * from the next Update or Render.
 */
using ImGuiNET;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using System;
using System.Runtime.CompilerServices;

namespace VoxelGame.Engine.Rendering.ImGUI;

/// <summary>
/// ImGui backend for the debug UI: feeds ImGui.NET the window's size, time and input, and draws
/// its draw lists with OpenGL over the finished game frame.
/// </summary>
public class ImGuiController
{
    /// <summary>
    /// Positions arrive in ImGui pixels; scaleTranslate.xy scales them and .zw shifts them into
    /// clip space, and Render sets it once per frame.
    /// </summary>
    private const string VertexSource = @"#version 330 core
layout(location = 0) in vec2 position;
layout(location = 1) in vec2 uv;
layout(location = 2) in vec4 color;
uniform vec4 scaleTranslate;
out vec2 fragUv;
out vec4 fragColor;
void main()
{
    fragUv = uv;
    fragColor = color;
    gl_Position = vec4(position * scaleTranslate.xy + scaleTranslate.zw, 0.0, 1.0);
}";

    /// <summary>
    /// Tints the bound texture by the vertex colour.
    /// </summary>
    private const string FragmentSource = @"#version 330 core
in vec2 fragUv;
in vec4 fragColor;
uniform sampler2D image;
out vec4 outColor;
void main()
{
    outColor = fragColor * texture(image, fragUv);
}";

    /// <summary>
    /// Only these keys reach ImGui, and each is reported as down or up on every Update, so key
    /// state is polled rather than queued. The letters cover ImGui's Ctrl text shortcuts.
    /// </summary>
    private static readonly (Keys Key, ImGuiKey ImGuiKey)[] KeyMap =
    {
        (Keys.Tab, ImGuiKey.Tab), (Keys.Left, ImGuiKey.LeftArrow), (Keys.Right, ImGuiKey.RightArrow),
        (Keys.Up, ImGuiKey.UpArrow), (Keys.Down, ImGuiKey.DownArrow), (Keys.PageUp, ImGuiKey.PageUp),
        (Keys.PageDown, ImGuiKey.PageDown), (Keys.Home, ImGuiKey.Home), (Keys.End, ImGuiKey.End),
        (Keys.Insert, ImGuiKey.Insert), (Keys.Delete, ImGuiKey.Delete), (Keys.Backspace, ImGuiKey.Backspace),
        (Keys.Space, ImGuiKey.Space), (Keys.Enter, ImGuiKey.Enter), (Keys.KeyPadEnter, ImGuiKey.KeypadEnter),
        (Keys.Escape, ImGuiKey.Escape), (Keys.A, ImGuiKey.A), (Keys.C, ImGuiKey.C), (Keys.V, ImGuiKey.V),
        (Keys.X, ImGuiKey.X), (Keys.Y, ImGuiKey.Y), (Keys.Z, ImGuiKey.Z),
        (Keys.LeftControl, ImGuiKey.LeftCtrl), (Keys.RightControl, ImGuiKey.RightCtrl),
        (Keys.LeftShift, ImGuiKey.LeftShift), (Keys.RightShift, ImGuiKey.RightShift),
        (Keys.LeftAlt, ImGuiKey.LeftAlt), (Keys.RightAlt, ImGuiKey.RightAlt),
        (Keys.LeftSuper, ImGuiKey.LeftSuper), (Keys.RightSuper, ImGuiKey.RightSuper)
    };

    /// <summary>
    /// Window size in pixels, used for DisplaySize, the viewport and to flip scissor boxes to GL's
    /// bottom-left origin.
    /// </summary>
    private int _width;
    private int _height;
    private readonly int _program;
    private readonly int _scaleTranslateLocation;
    private readonly int _vao;
    private readonly int _vbo;
    private readonly int _ebo;
    /// <summary>
    /// GL texture name that is also handed to ImGui as the atlas's texture ID, so draw commands
    /// come back with it.
    /// </summary>
    private readonly int _fontTexture;

    /// <summary>Needs the window's GL context current: it uploads the font atlas and builds the shader and buffers.</summary>
    public ImGuiController(int width, int height)
    {
        _width = width;
        _height = height;

        // Makes the new context current; another controller built later would take its place as
        // current.
        ImGui.SetCurrentContext(ImGui.CreateContext());
        var io = ImGui.GetIO();
        io.Fonts.AddFontDefault();
        // Draw commands may start past vertex 65535, so indices are drawn with a base vertex.
        io.BackendFlags |= ImGuiBackendFlags.RendererHasVtxOffset;

        // Builds the atlas with the fonts added so far, as 4 bytes per pixel.
        io.Fonts.GetTexDataAsRGBA32(out IntPtr pixels, out int atlasWidth, out int atlasHeight, out _);
        _fontTexture = GL.GenTexture();
        GL.BindTexture(TextureTarget.Texture2D, _fontTexture);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
        GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, atlasWidth, atlasHeight, 0, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
        GL.BindTexture(TextureTarget.Texture2D, 0);
        // The CPU copy of the atlas is freed only after TexImage2D has uploaded it.
        io.Fonts.SetTexID(_fontTexture);
        io.Fonts.ClearTexData();

        _program = GL.CreateProgram();
        int vertexShader = CompileShader(ShaderType.VertexShader, VertexSource);
        int fragmentShader = CompileShader(ShaderType.FragmentShader, FragmentSource);
        GL.AttachShader(_program, vertexShader);
        GL.AttachShader(_program, fragmentShader);
        // The linked program keeps its code, so the shader objects can be detached and deleted.
        GL.LinkProgram(_program);
        GL.DetachShader(_program, vertexShader);
        GL.DetachShader(_program, fragmentShader);
        GL.DeleteShader(vertexShader);
        GL.DeleteShader(fragmentShader);
        _scaleTranslateLocation = GL.GetUniformLocation(_program, "scaleTranslate");

        // ImDrawVert: position (2 floats), uv (2 floats), colour (4 bytes).
        int stride = Unsafe.SizeOf<ImDrawVert>();
        _vao = GL.GenVertexArray();
        _vbo = GL.GenBuffer();
        _ebo = GL.GenBuffer();
        GL.BindVertexArray(_vao);
        GL.BindBuffer(BufferTarget.ArrayBuffer, _vbo);
        GL.BindBuffer(BufferTarget.ElementArrayBuffer, _ebo);
        // Offsets 0, 8 and 16 bytes follow the vertex layout; with 8 + 8 + 4 bytes the stride is
        // 20. The colour's four bytes are normalized to 0..1.
        GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, stride, 0);
        GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, stride, 8);
        GL.VertexAttribPointer(2, 4, VertexAttribPointerType.UnsignedByte, true, stride, 16);
        GL.EnableVertexAttribArray(0);
        GL.EnableVertexAttribArray(1);
        GL.EnableVertexAttribArray(2);
        // The vertex array is unbound before the array buffer; the element buffer binding is part
        // of the vertex array's state, so _ebo stays attached to it.
        GL.BindVertexArray(0);
        GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
    }

    private static int CompileShader(ShaderType type, string source)
    {
        int shader = GL.CreateShader(type);
        GL.ShaderSource(shader, source);
        GL.CompileShader(shader);
        string log = GL.GetShaderInfoLog(shader);
        // Any non-empty info log is printed, and the shader is returned either way.
        if (!string.IsNullOrEmpty(log)) Console.WriteLine($"ImGui {type} failed: {log}");
        return shader;
    }

    /// <summary>
    /// Only stores the size; nothing is resized until the next Update or Render reads it.
    /// </summary>
    public void WindowResized(int width, int height)
    {
        _width = width;
        _height = height;
    }

    public void PressChar(char character)
    {
        // Typed text reaches ImGui only through here, apart from the polled keys.
        ImGui.GetIO().AddInputCharacter(character);
    }

    public void MouseScroll(Vector2 offset)
    {
        ImGui.GetIO().AddMouseWheelEvent(offset.X, offset.Y);
    }

    /// <summary>Starts an ImGui frame with this frame's input; the game then adds its windows until Render.</summary>
    public void Update(GameWindow window, float deltaSeconds)
    {
        var io = ImGui.GetIO();
        // A scale of one means ImGui's pixels are taken as framebuffer pixels.
        io.DisplaySize = new System.Numerics.Vector2(_width, _height);
        io.DisplayFramebufferScale = System.Numerics.Vector2.One;
        // ImGui refuses a zero time step.
        io.DeltaTime = deltaSeconds > 0 ? deltaSeconds : 1f / 60f;

        var mouse = window.MouseState;
        // A grabbed cursor is the camera's, not a pointer, so ImGui sees no mouse then.
        if (window.CursorState == OpenTK.Windowing.Common.CursorState.Grabbed)
            io.AddMousePosEvent(-float.MaxValue, -float.MaxValue);
        else
            io.AddMousePosEvent(mouse.Position.X, mouse.Position.Y);
        // Buttons 0, 1 and 2 are ImGui's left, right and middle.
        io.AddMouseButtonEvent(0, mouse.IsButtonDown(MouseButton.Left));
        io.AddMouseButtonEvent(1, mouse.IsButtonDown(MouseButton.Right));
        io.AddMouseButtonEvent(2, mouse.IsButtonDown(MouseButton.Middle));

        var keyboard = window.KeyboardState;
        foreach (var (key, imGuiKey) in KeyMap)
            io.AddKeyEvent(imGuiKey, keyboard.IsKeyDown(key));
        // Modifiers are sent both as the separate keys above and as ImGui's modifier keys, which
        // its shortcuts read.
        io.AddKeyEvent(ImGuiKey.ImGuiMod_Ctrl, keyboard.IsKeyDown(Keys.LeftControl) || keyboard.IsKeyDown(Keys.RightControl));
        io.AddKeyEvent(ImGuiKey.ImGuiMod_Shift, keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift));
        io.AddKeyEvent(ImGuiKey.ImGuiMod_Alt, keyboard.IsKeyDown(Keys.LeftAlt) || keyboard.IsKeyDown(Keys.RightAlt));
        io.AddKeyEvent(ImGuiKey.ImGuiMod_Super, keyboard.IsKeyDown(Keys.LeftSuper) || keyboard.IsKeyDown(Keys.RightSuper));

        ImGui.NewFrame();
    }

    /// <summary>
    /// Ends the ImGui frame and draws it to the bound framebuffer with blending and scissoring, no
    /// depth test or culling; blend, cull, depth test and scissor are put back as they were, and
    /// no program or vertex array is left bound.
    /// </summary>
    public unsafe void Render()
    {
        ImGui.Render();
        var drawData = ImGui.GetDrawData();
        // With no lists nothing is drawn and no GL state is touched.
        if (drawData.CmdListsCount == 0) return;

        // These four states are read here so they can be restored after drawing.
        bool blend = GL.IsEnabled(EnableCap.Blend);
        bool cullFace = GL.IsEnabled(EnableCap.CullFace);
        bool depthTest = GL.IsEnabled(EnableCap.DepthTest);
        bool scissorTest = GL.IsEnabled(EnableCap.ScissorTest);

        GL.Enable(EnableCap.Blend);
        GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
        GL.Disable(EnableCap.CullFace);
        GL.Disable(EnableCap.DepthTest);
        GL.Enable(EnableCap.ScissorTest);
        GL.Viewport(0, 0, _width, _height);

        // Maps ImGui's pixels (origin top left, y down) to clip space.
        var displayPos = drawData.DisplayPos;
        // For example, with DisplaySize 1280 by 720 and DisplayPos at zero, scale is (2/1280,
        // -2/720) and the translation is (-1, 1), so pixel (0, 0) maps to (-1, 1) and pixel (1280,
        // 720) to (1, -1).
        var scale = new Vector2(2f / drawData.DisplaySize.X, -2f / drawData.DisplaySize.Y);
        GL.ProgramUniform4(_program, _scaleTranslateLocation, new Vector4(scale.X, scale.Y, -1f - displayPos.X * scale.X, 1f - displayPos.Y * scale.Y));
        GL.UseProgram(_program);
        GL.ActiveTexture(TextureUnit.Texture0);
        GL.BindVertexArray(_vao);

        int vertexSize = Unsafe.SizeOf<ImDrawVert>();
        for (int n = 0; n < drawData.CmdListsCount; n++)
        {
            var list = drawData.CmdListsRange[n];
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vbo);
            // Each list replaces the whole contents of both buffers; indices are 16-bit, so 2
            // bytes each.
            GL.BufferData(BufferTarget.ArrayBuffer, list.VtxBuffer.Size * vertexSize, list.VtxBuffer.Data, BufferUsageHint.StreamDraw);
            // Goes to _ebo, since the bound vertex array carries that element buffer binding.
            GL.BufferData(BufferTarget.ElementArrayBuffer, list.IdxBuffer.Size * sizeof(ushort), list.IdxBuffer.Data, BufferUsageHint.StreamDraw);

            for (int i = 0; i < list.CmdBuffer.Size; i++)
            {
                var command = list.CmdBuffer[i];
                // Commands with a user callback, and commands whose clip rectangle is empty, are
                // skipped rather than drawn.
                var clip = command.ClipRect - new System.Numerics.Vector4(displayPos, displayPos.X, displayPos.Y);
                if (command.UserCallback != IntPtr.Zero || clip.Z <= clip.X || clip.W <= clip.Y) continue;

                // GL's scissor box counts from the bottom left.
                GL.Scissor((int)clip.X, (int)(_height - clip.W), (int)(clip.Z - clip.X), (int)(clip.W - clip.Y));
                GL.BindTexture(TextureTarget.Texture2D, (int)command.TextureId);
                // IdxOffset counts indices, so it is doubled into a byte offset, and VtxOffset is
                // added to every index as the base vertex.
                GL.DrawElementsBaseVertex(PrimitiveType.Triangles, (int)command.ElemCount, DrawElementsType.UnsignedShort,
                    (IntPtr)(command.IdxOffset * sizeof(ushort)), (int)command.VtxOffset);
            }
        }

        // Clears the bindings and puts the four saved states back.
        GL.BindVertexArray(0);
        GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        GL.BindTexture(TextureTarget.Texture2D, 0);
        GL.UseProgram(0);
        SetEnabled(EnableCap.Blend, blend);
        SetEnabled(EnableCap.CullFace, cullFace);
        SetEnabled(EnableCap.DepthTest, depthTest);
        SetEnabled(EnableCap.ScissorTest, scissorTest);
    }

    private static void SetEnabled(EnableCap cap, bool enabled)
    {
        if (enabled) GL.Enable(cap);
        else GL.Disable(cap);
    }

    /// <summary>Prints every pending OpenGL error, each with the title.</summary>
    public static void CheckGLError(string title)
    {
        // GL.GetError reports one recorded error per call, so the loop runs until it returns
        // NoError.
        for (var error = GL.GetError(); error != ErrorCode.NoError; error = GL.GetError())
        {
            Console.WriteLine($"OpenGL error ({title}): {error}");
        }
    }
}
