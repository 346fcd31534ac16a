// Stands in for OpenTK 4 (not served by any registry here), written from the game's calls:
// the few GLFW 3 entry points the window needs, bound to Debian's libglfw.so.3. Constants are from
// /usr/include/GLFW/glfw3.h.
using System.Runtime.InteropServices;

namespace OpenTK.Windowing.GraphicsLibraryFramework;

/// <summary>
/// Every window and monitor handle is a bare IntPtr here, where OpenTK's GLFW bindings use typed
/// Window* and Monitor* pointers.
/// </summary>
internal static unsafe class GLFWNative
{
    private const string Lib = "libglfw.so.3";

    public const int Release = 0, Press = 1;
    public const int ClientApi = 0x00022001, ContextVersionMajor = 0x00022002, ContextVersionMinor = 0x00022003;
    public const int OpenGLForwardCompat = 0x00022006, OpenGLDebugContext = 0x00022007, OpenGLProfile = 0x00022008;
    public const int OpenGLApi = 0x00030001, OpenGLEsApi = 0x00030002, OpenGLCoreProfile = 0x00032001, OpenGLCompatProfile = 0x00032002;
    public const int Cursor = 0x00033001, CursorNormal = 0x00034001, CursorHidden = 0x00034002, CursorDisabled = 0x00034003;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void KeyFun(IntPtr w, int key, int scancode, int action, int mods);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void CharFun(IntPtr w, uint codepoint);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void MouseButtonFun(IntPtr w, int button, int action, int mods);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void DoubleFun(IntPtr w, double x, double y);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void SizeFun(IntPtr w, int width, int height);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void WindowFun(IntPtr w);

    /// <summary>GLFWimage: size in pixels and RGBA rows from the top.</summary>
    public struct Image
    {
        public int Width, Height;
        public byte* Pixels;
    }

    [DllImport(Lib)] public static extern int glfwInit();
    [DllImport(Lib)] public static extern void glfwTerminate();
    [DllImport(Lib)] public static extern int glfwGetError(out IntPtr description);
    [DllImport(Lib)] public static extern void glfwWindowHint(int hint, int value);
    /// <summary>
    /// The title goes in as raw bytes, so the caller must pass UTF-8 with a trailing zero; OpenTK's
    /// GLFW.CreateWindow takes a string.
    /// </summary>
    [DllImport(Lib)] public static extern IntPtr glfwCreateWindow(int width, int height, byte[] title, IntPtr monitor, IntPtr share);
    [DllImport(Lib)] public static extern void glfwDestroyWindow(IntPtr window);
    [DllImport(Lib)] public static extern int glfwWindowShouldClose(IntPtr window);
    [DllImport(Lib)] public static extern void glfwSetWindowShouldClose(IntPtr window, int value);
    [DllImport(Lib)] public static extern void glfwSetWindowIcon(IntPtr window, int count, Image* images);
    [DllImport(Lib)] public static extern void glfwSetWindowPos(IntPtr window, int x, int y);
    [DllImport(Lib)] public static extern void glfwGetWindowSize(IntPtr window, out int width, out int height);
    [DllImport(Lib)] public static extern IntPtr glfwGetPrimaryMonitor();
    [DllImport(Lib)] public static extern void glfwGetMonitorPos(IntPtr monitor, out int x, out int y);
    /// <summary>
    /// The GLFWvidmode comes back as int*, so its fields are read by index; OpenTK returns a typed
    /// VideoMode*.
    /// </summary>
    [DllImport(Lib)] public static extern int* glfwGetVideoMode(IntPtr monitor);
    [DllImport(Lib)] public static extern void glfwMakeContextCurrent(IntPtr window);
    [DllImport(Lib)] public static extern IntPtr glfwGetProcAddress(string name);
    [DllImport(Lib)] public static extern void glfwSwapBuffers(IntPtr window);
    [DllImport(Lib)] public static extern void glfwSwapInterval(int interval);
    [DllImport(Lib)] public static extern void glfwPollEvents();
    [DllImport(Lib)] public static extern void glfwSetInputMode(IntPtr window, int mode, int value);
    [DllImport(Lib)] public static extern void glfwGetCursorPos(IntPtr window, out double x, out double y);
    [DllImport(Lib)] public static extern void glfwSetCursorPos(IntPtr window, double x, double y);
    [DllImport(Lib)] public static extern IntPtr glfwSetKeyCallback(IntPtr window, KeyFun callback);
    [DllImport(Lib)] public static extern IntPtr glfwSetCharCallback(IntPtr window, CharFun callback);
    [DllImport(Lib)] public static extern IntPtr glfwSetMouseButtonCallback(IntPtr window, MouseButtonFun callback);
    [DllImport(Lib)] public static extern IntPtr glfwSetCursorPosCallback(IntPtr window, DoubleFun callback);
    [DllImport(Lib)] public static extern IntPtr glfwSetScrollCallback(IntPtr window, DoubleFun callback);
    [DllImport(Lib)] public static extern IntPtr glfwSetWindowSizeCallback(IntPtr window, SizeFun callback);
    [DllImport(Lib)] public static extern IntPtr glfwSetWindowCloseCallback(IntPtr window, WindowFun callback);

    /// <summary>Throws with GLFW's own description of the last error.</summary>
    public static void Fail(string what)
    {
        glfwGetError(out IntPtr description);
        throw new InvalidOperationException($"GLFW: {what} failed: {Marshal.PtrToStringUTF8(description)}");
    }
}
