// Stands in for OpenTK 4 (not served by any registry here), written from the game's calls:
// keys and mouse buttons with GLFW's values, and the per-frame input state the window fills from
// libglfw3's callbacks.
using OpenTK.Mathematics;

namespace OpenTK.Windowing.GraphicsLibraryFramework;

public enum Keys
{
    Unknown = -1, Space = 32, Apostrophe = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
    D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9, Semicolon = 59, Equal = 61,
    A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    LeftBracket = 91, Backslash = 92, RightBracket = 93, GraveAccent = 96,
    Escape = 256, Enter, Tab, Backspace, Insert, Delete, Right, Left, Down, Up, PageUp, PageDown, Home, End,
    F1 = 290, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    KeyPadEnter = 335,
    LeftShift = 340, LeftControl, LeftAlt, LeftSuper, RightShift, RightControl, RightAlt, RightSuper, Menu,
    LastKey = Menu
}

public enum MouseButton
{
    Button1 = 0, Button2, Button3, Button4, Button5, Button6, Button7, Button8,
    Left = Button1, Right = Button2, Middle = Button3, Last = Button8
}

/// <summary>
/// Held state now and in the previous frame. A press released before any frame saw it stays down
/// for one frame, so a tap shorter than a frame still reads as pressed, then released.
/// </summary>
internal class FrameButtons(int count)
{
    private readonly bool[] _down = new bool[count];
    private readonly bool[] _previous = new bool[count];
    private readonly bool[] _releaseLater = new bool[count];

    public void NewFrame()
    {
        Array.Copy(_down, _previous, count);
        for (int i = 0; i < count; i++)
        {
            if (_releaseLater[i]) _down[i] = false;
            _releaseLater[i] = false;
        }
    }

    public void Set(int index, bool down)
    {
        if (index < 0 || index >= count) return;
        _releaseLater[index] = !down && _down[index] && !_previous[index];
        if (!_releaseLater[index]) _down[index] = down;
    }

    public bool Down(int index) => index >= 0 && _down[index];
    public bool Pressed(int index) => index >= 0 && _down[index] && !_previous[index];
    public bool Released(int index) => index >= 0 && !_down[index] && _previous[index];
}

/// <summary>Keys held now and in the previous frame; the window updates it before each update frame.</summary>
public class KeyboardState
{
    internal readonly FrameButtons Buttons = new((int)Keys.LastKey + 1);

    public bool IsKeyDown(Keys key) => Buttons.Down((int)key);

    /// <summary>Down this frame, up the frame before.</summary>
    public bool IsKeyPressed(Keys key) => Buttons.Pressed((int)key);

    /// <summary>Up this frame, down the frame before.</summary>
    public bool IsKeyReleased(Keys key) => Buttons.Released((int)key);
}

/// <summary>Cursor position (window pixels, origin top left), buttons and accumulated wheel offset, now and in the previous frame.</summary>
public class MouseState
{
    internal readonly FrameButtons Buttons = new((int)MouseButton.Last + 1);

    public Vector2 Position { get; internal set; }
    public Vector2 PreviousPosition { get; private set; }
    public Vector2 Delta => Position - PreviousPosition;
    public Vector2 Scroll { get; internal set; }
    public Vector2 PreviousScroll { get; private set; }
    public Vector2 ScrollDelta => Scroll - PreviousScroll;

    internal void NewFrame()
    {
        Buttons.NewFrame();
        PreviousPosition = Position;
        PreviousScroll = Scroll;
    }

    public bool IsButtonDown(MouseButton button) => Buttons.Down((int)button);

    public bool IsButtonPressed(MouseButton button) => Buttons.Pressed((int)button);

    public bool IsButtonReleased(MouseButton button) => Buttons.Released((int)button);
}
