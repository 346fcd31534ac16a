// Stands in for OpenTK 4 (not served by any registry here), written from the game's calls:
// a GLFW window with an OpenGL context over Debian's libglfw.so.3, and its frame loop.
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Common.Input;
using OpenTK.Windowing.GraphicsLibraryFramework;
using static OpenTK.Windowing.GraphicsLibraryFramework.GLFWNative;

namespace OpenTK.Windowing.Desktop;

/// <summary>The loop is not throttled: one update and one render per loop, paced by VSync.</summary>
public class GameWindowSettings
{
}

public class NativeWindowSettings
{
    public ContextAPI API { get; set; } = ContextAPI.OpenGL;
    public Version APIVersion { get; set; } = new(3, 3);
    public ContextProfile Profile { get; set; } = ContextProfile.Core;
    public ContextFlags Flags { get; set; } = ContextFlags.Default;
    public Vector2i ClientSize { get; set; } = new(640, 360);
    public string Title { get; set; } = "";
    public VSyncMode Vsync { get; set; } = VSyncMode.On;
}

public class GLFWGraphicsContext
{
    private readonly IntPtr _window;

    internal GLFWGraphicsContext(IntPtr window) => _window = window;

    public void SwapBuffers() => glfwSwapBuffers(_window);
}

public class MonitorInfo
{
    /// <summary>The monitor's position and current video mode size, in screen coordinates.</summary>
    public Box2i ClientArea { get; internal init; }
}

public static class Monitors
{
    public static unsafe MonitorInfo GetPrimaryMonitor()
    {
        IntPtr monitor = glfwGetPrimaryMonitor();
        glfwGetMonitorPos(monitor, out int x, out int y);
        // GLFWvidmode starts with width and height.
        int* mode = glfwGetVideoMode(monitor);
        return new MonitorInfo { ClientArea = new Box2i(x, y, x + mode[0], y + mode[1]) };
    }
}

/// <summary>
/// The constructor creates the window and makes its context current, so GL calls work from then on
/// (GL loads its entry points on the first call). Run calls OnLoad, then OnResize with the client
/// size, then loops until the window closes: input state rolls over, events are polled (firing
/// OnTextInput, OnMouseWheel, OnResize, OnClosing), then OnUpdateFrame and OnRenderFrame get the
/// seconds since the previous loop. Buffers are not swapped here: the renderer calls Context.SwapBuffers.
/// </summary>
public class GameWindow : IDisposable
{
    private readonly IntPtr _window;
    private Vector2i _clientSize;
    private Vector2i _location;
    private CursorState _cursorState;
    private WindowIcon _icon;

    // Native code holds only pointers to these delegates, so they live as long as the window.
    private readonly KeyFun _keyFun;
    private readonly CharFun _charFun;
    private readonly MouseButtonFun _mouseButtonFun;
    private readonly DoubleFun _cursorPosFun;
    private readonly DoubleFun _scrollFun;
    private readonly SizeFun _sizeFun;
    private readonly WindowFun _closeFun;

    public GameWindow(GameWindowSettings gameWindowSettings, NativeWindowSettings nativeWindowSettings)
    {
        var settings = nativeWindowSettings;
        if (glfwInit() == 0) Fail("glfwInit");

        glfwWindowHint(ClientApi, settings.API switch { ContextAPI.OpenGL => OpenGLApi, ContextAPI.OpenGLES => OpenGLEsApi, _ => 0 });
        glfwWindowHint(ContextVersionMajor, settings.APIVersion.Major);
        glfwWindowHint(ContextVersionMinor, settings.APIVersion.Minor);
        glfwWindowHint(OpenGLProfile, settings.Profile switch { ContextProfile.Core => OpenGLCoreProfile, ContextProfile.Compatability => OpenGLCompatProfile, _ => 0 });
        glfwWindowHint(OpenGLForwardCompat, settings.Flags.HasFlag(ContextFlags.ForwardCompatible) ? 1 : 0);
        glfwWindowHint(OpenGLDebugContext, settings.Flags.HasFlag(ContextFlags.Debug) ? 1 : 0);

        _window = glfwCreateWindow(settings.ClientSize.X, settings.ClientSize.Y, Encoding.UTF8.GetBytes(settings.Title + "\0"), IntPtr.Zero, IntPtr.Zero);
        if (_window == IntPtr.Zero) Fail("glfwCreateWindow");
        glfwMakeContextCurrent(_window);
        Context = new GLFWGraphicsContext(_window);
        glfwSwapInterval(settings.Vsync == VSyncMode.Off ? 0 : 1);

        glfwGetWindowSize(_window, out int width, out int height);
        _clientSize = new Vector2i(width, height);
        glfwGetCursorPos(_window, out double cursorX, out double cursorY);
        MouseState.Position = new Vector2((float)cursorX, (float)cursorY);

        _keyFun = (_, key, _, action, _) => KeyboardState.Buttons.Set(key, action != Release);
        _charFun = (_, codepoint) => OnTextInput(new TextInputEventArgs((int)codepoint));
        _mouseButtonFun = (_, button, action, _) => MouseState.Buttons.Set(button, action != Release);
        _cursorPosFun = (_, x, y) => MouseState.Position = new Vector2((float)x, (float)y);
        _scrollFun = (_, x, y) =>
        {
            var offset = new Vector2((float)x, (float)y);
            MouseState.Scroll += offset;
            OnMouseWheel(new MouseWheelEventArgs(offset));
        };
        _sizeFun = (_, w, h) =>
        {
            _clientSize = new Vector2i(w, h);
            OnResize(new ResizeEventArgs(_clientSize));
        };
        _closeFun = _ =>
        {
            var args = new CancelEventArgs();
            OnClosing(args);
            if (args.Cancel) glfwSetWindowShouldClose(_window, 0);
        };
        glfwSetKeyCallback(_window, _keyFun);
        glfwSetCharCallback(_window, _charFun);
        glfwSetMouseButtonCallback(_window, _mouseButtonFun);
        glfwSetCursorPosCallback(_window, _cursorPosFun);
        glfwSetScrollCallback(_window, _scrollFun);
        glfwSetWindowSizeCallback(_window, _sizeFun);
        glfwSetWindowCloseCallback(_window, _closeFun);
    }

    public GLFWGraphicsContext Context { get; }
    public KeyboardState KeyboardState { get; } = new();
    public MouseState MouseState { get; } = new();
    public Vector2i ClientSize => _clientSize;

    /// <summary>Setting it moves the cursor; the position counts from this frame on, without a jump in Delta next frame.</summary>
    public Vector2 MousePosition
    {
        get => MouseState.Position;
        set
        {
            glfwSetCursorPos(_window, value.X, value.Y);
            MouseState.Position = value;
        }
    }

    public CursorState CursorState
    {
        get => _cursorState;
        set
        {
            _cursorState = value;
            glfwSetInputMode(_window, Cursor, value switch { CursorState.Hidden => CursorHidden, CursorState.Grabbed => CursorDisabled, _ => CursorNormal });
        }
    }

    /// <summary>Top-left corner of the window in screen coordinates.</summary>
    public Vector2i Location
    {
        get => _location;
        set
        {
            _location = value;
            glfwSetWindowPos(_window, value.X, value.Y);
        }
    }

    public unsafe WindowIcon Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            var images = new GLFWNative.Image[value.Images.Length];
            var pins = value.Images.Select(i => System.Runtime.InteropServices.GCHandle.Alloc(i.Data, System.Runtime.InteropServices.GCHandleType.Pinned)).ToArray();
            for (int i = 0; i < images.Length; i++)
                images[i] = new GLFWNative.Image { Width = value.Images[i].Width, Height = value.Images[i].Height, Pixels = (byte*)pins[i].AddrOfPinnedObject() };
            // GLFW copies the pixels before returning.
            fixed (GLFWNative.Image* p = images) glfwSetWindowIcon(_window, images.Length, p);
            foreach (var pin in pins) pin.Free();
        }
    }

    private bool ShouldClose => glfwWindowShouldClose(_window) != 0;

    public virtual void Run()
    {
        OnLoad();
        OnResize(new ResizeEventArgs(_clientSize));

        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!ShouldClose)
        {
            KeyboardState.Buttons.NewFrame();
            MouseState.NewFrame();
            glfwPollEvents();
            if (ShouldClose) break;

            double now = clock.Elapsed.TotalSeconds;
            var args = new FrameEventArgs(now - last);
            last = now;

            OnUpdateFrame(args);
            // A close requested during the update skips this frame's render.
            if (ShouldClose) break;
            OnRenderFrame(args);
        }
    }

    /// <summary>Asks OnClosing; unless it cancels, the loop ends before the next render.</summary>
    public void Close()
    {
        var args = new CancelEventArgs();
        OnClosing(args);
        if (!args.Cancel) glfwSetWindowShouldClose(_window, 1);
    }

    public void Dispose()
    {
        glfwDestroyWindow(_window);
        glfwTerminate();
        GC.SuppressFinalize(this);
    }

    // Overridable hooks; the base versions have nothing to do.
    protected virtual void OnLoad() { }
    protected virtual void OnUpdateFrame(FrameEventArgs args) { }
    protected virtual void OnRenderFrame(FrameEventArgs args) { }
    protected virtual void OnResize(ResizeEventArgs e) { }
    protected virtual void OnClosing(CancelEventArgs e) { }
    protected virtual void OnTextInput(TextInputEventArgs e) { }
    protected virtual void OnMouseWheel(MouseWheelEventArgs e) { }
}
