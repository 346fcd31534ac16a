// Stands in for OpenTK 4 (not served by any registry here), written from the game's calls:
// the window's settings enums, event arguments and icon image, over libglfw3.
using OpenTK.Mathematics;

namespace OpenTK.Windowing.Common
{
    public enum ContextAPI { NoAPI, OpenGLES, OpenGL }

    public enum ContextProfile { Any, Compatability, Core }

    [Flags]
    public enum ContextFlags { Default = 0, Debug = 1, ForwardCompatible = 2 }

    /// <summary>Off: swap interval 0; On and Adaptive: swap interval 1.</summary>
    public enum VSyncMode { Off, On, Adaptive }

    /// <summary>Normal shows the cursor, Hidden hides it over the window, Grabbed hides and locks it (unbounded movement).</summary>
    public enum CursorState { Normal, Hidden, Grabbed }

    /// <summary>Time is the seconds since the previous frame.</summary>
    public readonly struct FrameEventArgs(double time)
    {
        public double Time { get; } = time;
    }

    public readonly struct ResizeEventArgs(Vector2i size)
    {
        public Vector2i Size { get; } = size;
        public int Width => Size.X;
        public int Height => Size.Y;
    }

    /// <summary>One typed character as a Unicode code point.</summary>
    public readonly struct TextInputEventArgs(int unicode)
    {
        public int Unicode { get; } = unicode;
    }

    /// <summary>Offset is the wheel movement of this event (x horizontal, y vertical).</summary>
    public readonly struct MouseWheelEventArgs(Vector2 offset)
    {
        public Vector2 Offset { get; } = offset;
    }
}

namespace OpenTK.Windowing.Common.Input
{
    /// <summary>Width x height pixels, 4 bytes each in RGBA order, rows from the top.</summary>
    public class Image(int width, int height, byte[] data)
    {
        public int Width { get; } = width;
        public int Height { get; } = height;
        public byte[] Data { get; } = data;
    }

    public class WindowIcon(params Image[] images)
    {
        public Image[] Images { get; } = images;
    }
}
