/*
 * Game window on a forward-compatible OpenGL 4.6 context that passes OpenTK's load, update,
 * render, resize and closing callbacks on to public Action hooks. Each hook starts as a no-op, so
 * the hooks can be invoked without null checks. Input state is refreshed before the update hook,
 * OpenGL debug messages go to the console, and the cursor mode is synced from Input after load and
 * after each render. Holding Right Control closes the window.
 */
using OpenTK.Mathematics;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;
using System.Runtime.InteropServices;

namespace VoxelGame.Rendering
{
    public class WindowManager : GameWindow
    {
        /// <summary>
        /// Kept in a field so the delegate handed to the native debug callback stays reachable for
        /// the garbage collector while OpenGL holds it.
        /// </summary>
        DebugProc _debugProc;

        public Action Event_Load = () => { };
        public Action Event_UpdateFrame = () => { };
        public Action<double> Event_RenderFrame = (time) => { };
        public Action<Vector2i> Event_ResizeWindow = (_) => { };
        public Action Event_OnClose = () => { };

        public WindowManager() : base(new GameWindowSettings(), new NativeWindowSettings()
        {
            API = ContextAPI.OpenGL,
            APIVersion = Version.Parse("4.6"),
            Flags = ContextFlags.ForwardCompatible
        })
        {
        }

        protected override void OnUpdateFrame(FrameEventArgs args)
        {
            // Input is refreshed first so the update hook reads this frame's keyboard and mouse
            // state.
            Input.UpdateInput(KeyboardState, MouseState, ClientSize, CursorState);
            
            Event_UpdateFrame();

            if (KeyboardState.IsKeyDown(Keys.RightControl))
            {
                Close();
            }

            base.OnUpdateFrame(args);
        }

        protected override void OnLoad()
        {
            Input.UpdateInput(KeyboardState, MouseState, ClientSize, CursorState);

            GL.Enable(EnableCap.DebugOutput);
            // With synchronous output, the callback runs on the calling thread during the GL call
            // that produced the message.
            GL.Enable(EnableCap.DebugOutputSynchronous);

            _debugProc = OnOpenGLError;
            GC.KeepAlive(_debugProc);
            GL.DebugMessageCallback(_debugProc, IntPtr.Zero);

            Event_Load();
            HandleCursorUpdate();
            base.OnLoad();
        }

        private static void OnOpenGLError(DebugSource source, DebugType type, int id, DebugSeverity severity, int length, nint message, nint userParam)
        {
            // The explicit length lets the message be read with its exact byte count rather than
            // relying on a terminator.
            string messageString = Marshal.PtrToStringAnsi(message, length);

            Console.WriteLine($"OpenGL Error, Source: {source}, Type: {type}, ID: {id}, Message: {messageString}");
        }

        protected override void OnRenderFrame(FrameEventArgs args)
        {
            // Queued mesh deletions are processed before the frame's render hook runs.
            OpenGLGen.HandleQueuedMeshDeletion();

            Event_RenderFrame(args.Time);
            HandleCursorUpdate();

            // Presents the frame only after the render hook and the cursor sync have run.
            Context.SwapBuffers();

            base.OnRenderFrame(args);
        }

        /// <summary>
        /// Acts only when Input's requested state differs from the window's. Each change recenters
        /// the mouse; ClientSize / 2 is integer division, so a 1280×720 client area puts it at
        /// (640, 360).
        /// </summary>
        private void HandleCursorUpdate()
        {
            if (CursorState != Input.GetCursorState())
            {
                CursorState = Input.GetCursorState();
                MousePosition = ClientSize / 2;
            }
        }

        protected override void OnResize(ResizeEventArgs e)
        {
            // Passes the new client size to the hook before OpenTK's own resize handling.
            Event_ResizeWindow(e.Size);
            base.OnResize(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The close hook runs before the base class proceeds with closing.
            Event_OnClose();

            base.OnClosing(e);
        }
    }
}
