/*
 * Opens an OpenGL 4.4 core-profile window and passes its load, update, render, resize and close
 * events to public callback fields. Each update refreshes input, runs the update callback, then
 * closes the window if a close was requested. Each render processes queued mesh deletions, updates
 * ImGui, runs the render callback, draws ImGui on top, syncs the cursor state and swaps buffers.
 * Close requests go through a static flag shared by all instances.
 */
using ImGuiNET;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Desktop;
using StbImageSharp;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using VoxelGame.Engine.Rendering.ImGUI;
using VoxelGame.Engine.UI;

namespace VoxelGame.Engine.Rendering
{
    public class WindowManager : GameWindow
    {
        /// <summary>
        /// Each callback starts as a no-op, so Invoke needs no null check; assign real handlers
        /// before the window runs.
        /// </summary>
        public Action Event_Load = () => { };
        public Action Event_UpdateFrame = () => { };
        public Action<double> Event_RenderFrame = (time) => { };
        public Action<Vector2i> Event_ResizeWindow = (size) => { };
        public Action Event_OnClose = () => { };

        private readonly ImGuiController _imguiController;
        /// <summary>
        /// OpenGL keeps only a native pointer to the debug callback, so this field holds the
        /// delegate to stop it being garbage-collected while it is registered.
        /// </summary>
        private readonly DebugProc _debugProc;
        /// <summary>
        /// Static so that any code can request a close through TriggerClose. The flag is acted on
        /// in the next OnUpdateFrame.
        /// </summary>
        private static bool _closeTriggered;

        public WindowManager() : base(new GameWindowSettings(), new NativeWindowSettings()
        {
            API = OpenTK.Windowing.Common.ContextAPI.OpenGL,
            APIVersion = Version.Parse("4.4"),
            Flags = OpenTK.Windowing.Common.ContextFlags.ForwardCompatible,
            Profile = OpenTK.Windowing.Common.ContextProfile.Core,
            ClientSize = new Vector2i(1280, 720),
            Title = ApplicationDetails.GameName,
            Vsync = VSyncMode.Adaptive
        })
        {
            _imguiController = new ImGuiController(ClientSize.X, ClientSize.Y);
            _debugProc = OnOpenGLError;
            GC.KeepAlive(_debugProc);

            // The icon path is relative to the working directory, and a missing file throws from
            // the constructor.
            using (FileStream stream = File.OpenRead(@"./Engine/Textures/GameIcon.png"))
            {
                ImageResult result = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
                OpenTK.Windowing.Common.Input.Image windowIcon = new OpenTK.Windowing.Common.Input.Image(result.Width, result.Height, result.Data);
                Icon = new OpenTK.Windowing.Common.Input.WindowIcon(windowIcon);
            }

            Location = (Vector2i)Monitors.GetPrimaryMonitor().ClientArea.Center / 2;
        }

        public static void TriggerClose()
        {
            _closeTriggered = true;
        }

        protected override void OnUpdateFrame(FrameEventArgs args)
        {
            // Input is updated before the update callback, so game code reads this frame's
            // keyboard and mouse state.
            Input.UpdateInput(KeyboardState, MouseState, ClientSize, CursorState);
            Event_UpdateFrame.Invoke();
            // The close request is checked after the update callback, so the current update
            // finishes first.
            if (_closeTriggered)
            {
                Close();
            }
            base.OnUpdateFrame(args);
        }

        protected override void OnLoad()
        {
            Input.UpdateInput(KeyboardState, MouseState, ClientSize, CursorState);

            GL.Enable(EnableCap.DebugOutput);
            // Synchronous output runs the callback before the failing GL call returns, so the
            // message appears next to the call that caused it.
            GL.Enable(EnableCap.DebugOutputSynchronous);
            GL.DebugMessageCallback(_debugProc, 0);

            // The load callback runs after the debug callback is registered, so GL errors during
            // game loading are logged.
            Event_Load.Invoke();

            HandleCursorUpdate();

            base.OnLoad();
        }

        private static void OnOpenGLError(DebugSource source, DebugType type, int id,
                                             DebugSeverity severity, int length, IntPtr message, IntPtr userParam)
        {
            var str = Marshal.PtrToStringAnsi(message, length);
            Console.WriteLine($"OpenGL Error, Source: {source}, Type: {type}, ID: {id}, Message: {str}");
        }

        protected override void OnRenderFrame(FrameEventArgs args)
        {
            // Queued mesh deletions run before any drawing in the frame.
            OpenGLGen.HandleQueuedMeshDeletion();
            _imguiController.Update(this, (float)args.Time);
            Event_RenderFrame.Invoke(args.Time);
            // ImGui is drawn after the game's render callback, so it appears on top.
            _imguiController.Render();
            ImGuiController.CheckGLError("End of frame");

            HandleCursorUpdate();

            Context.SwapBuffers();
            base.OnRenderFrame(args);
        }

        /// <summary>
        /// Applies the cursor state requested through Input, and moves the mouse to the window
        /// centre only when that state actually changes.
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
            // The game callback gets the new size before the base handler runs; ImGui is resized
            // afterwards from the updated ClientSize.
            Event_ResizeWindow(e.Size);
            base.OnResize(e);
            _imguiController.WindowResized(ClientSize.X, ClientSize.Y);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            Event_OnClose.Invoke();
            base.OnClosing(e);
        }

        protected override void OnTextInput(TextInputEventArgs e)
        {
            base.OnTextInput(e);
            _imguiController.PressChar((char)e.Unicode);
            // Each typed character goes to both ImGui and the engine's UI manager.
            UIManager.AddCharacterInput((char)e.Unicode);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            _imguiController.MouseScroll(e.Offset);
        }
    }
}
