using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.UI;

namespace VoxelGame.Engine;

/// <summary>
/// Opens the window and hands its events to the engine. Run from the output folder: paths are
/// relative to it.
/// </summary>
public static class Program
{
    public static void Main()
    {
        using var window = new WindowManager();
        Renderer renderer = null;

        // The sprites must exist before the renderer and the UI, whose main menu uses them.
        window.Event_Load = () =>
        {
            UISprites.Initialize();
            renderer = new Renderer();
            UIManager.Initialize();
        };
        window.Event_RenderFrame = timeDelta => renderer.Render(timeDelta);
        window.Event_ResizeWindow = size => renderer.Resize(size);
        window.Event_OnClose = OpenGLGen.CleanUp;

        window.Run();
    }
}
