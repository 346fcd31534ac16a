/*
 * Keeps the keyboard, mouse and cursor state passed to UpdateInput each frame, and answers queries
 * about it through static methods. Before the first update, every query returns false or zero.
 * ChangeCursorLock records a cursor mode and zeroes MouseDelta for a few updates. UpdateInput then
 * overwrites that mode with the one passed in.
 */
using OpenTK.Windowing.GraphicsLibraryFramework;
using OpenTK.Mathematics;

namespace VoxelGame.Engine
{
    public static class Input
    {
        private static KeyboardState? _currentKeyboardState;
        private static MouseState? _currentMouseState;

        private static OpenTK.Windowing.Common.CursorState _currentCursorState;

        /// <summary>
        /// Number of remaining updates during which MouseDelta reports zero. ChangeCursorLock sets
        /// it and UpdateInput lowers it.
        /// </summary>
        private static int _cursorDeltaBlockedFrames = 0;
        private static Vector2 _screenSize;

        public static void UpdateInput(KeyboardState keyboardState, MouseState mouseState, Vector2 screenSize, OpenTK.Windowing.Common.CursorState cursorState)
        {
            _currentKeyboardState = keyboardState;
            _currentMouseState = mouseState;
            _currentCursorState = cursorState;
            _screenSize = screenSize;

            if (_cursorDeltaBlockedFrames > 0)
                _cursorDeltaBlockedFrames--;
        }

        /// <summary>
        /// True only on the update when the button went down, unlike Mouse, which stays true while
        /// the button is held.
        /// </summary>
        public static bool MouseDown(MouseButton button)
        {
            return _currentMouseState?.IsButtonPressed(button) ?? false;
        }

        public static bool MouseUp(MouseButton button)
        {
            return _currentMouseState?.IsButtonReleased(button) ?? false;
        }

        public static bool Mouse(MouseButton button)
        {
            return _currentMouseState?.IsButtonDown(button) ?? false;
        }

        public static bool KeyDown(Keys key)
        {
            return _currentKeyboardState?.IsKeyPressed(key) ?? false;
        }

        public static bool KeyUp(Keys key)
        {
            return _currentKeyboardState?.IsKeyReleased(key) ?? false;
        }

        public static bool Key(Keys key)
        {
            return _currentKeyboardState?.IsKeyDown(key) ?? false;
        }

        /// <summary>
        /// Key a adds scale and key b subtracts it. Holding both gives 0, and holding only b with
        /// scale 2 gives -2.
        /// </summary>
        public static float KeysAsAxis(Keys a, Keys b, float scale = 1f)
        {
            float axis = 0;
            if (Key(a))
                axis += scale;
            if (Key(b))
                axis -= scale;
            return axis;
        }

        public static Vector2 MouseDelta()
        {
            // After ChangeCursorLock sets 3, the next two updates lower it to 2 and 1 and still
            // return zero. The third update reaches 0 and lets the delta through.
            if (_cursorDeltaBlockedFrames > 0)
                return Vector2.Zero;
                
            return _currentMouseState?.Delta ?? Vector2.Zero;
        }

        public static float ScrollDelta()
        {
            return _currentMouseState?.ScrollDelta.Y ?? 0;
        }

        public static Vector2 MousePosition()
        {
            var position = _currentMouseState?.Position ?? Vector2.Zero;
            // Flips Y so the origin is the bottom-left corner, matching the orthographic
            // projection. With height 600, a cursor at y 100 becomes 500.
            position.Y = _screenSize.Y - position.Y;
            return position;
        }

        public static void ChangeCursorLock(bool locked)
        {
            if (locked)
                _currentCursorState = OpenTK.Windowing.Common.CursorState.Grabbed;    
            else
                _currentCursorState = OpenTK.Windowing.Common.CursorState.Normal;        

            // This prevents cursor jumps when the cursor mode changes
            _cursorDeltaBlockedFrames = 3;
        }

        public static OpenTK.Windowing.Common.CursorState GetCursorState()
        {
            return _currentCursorState;
        }
    }
}
