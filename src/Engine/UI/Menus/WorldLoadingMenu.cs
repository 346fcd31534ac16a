/*
 * Shows a loading screen while a world is loaded or generated on a background task. The task
 * reports progress strings through OnLoadingUpdate. Each Render shows the latest string with a
 * spinning gear. Once the string is "Complete" and a world instance exists, the menu closes itself
 * and locks the cursor.
 */
using VoxelGame.Engine.Chunks;
using OpenTK.Mathematics;
using Newtonsoft.Json;

namespace VoxelGame.Engine.UI.Menus;

public class WorldLoadingMenu : IUIMenu
{
    private readonly Task _loadingTask;
    private string _loadingState = "Loading...";
    private double _timeSinceStarted;
    
    public override bool IsEscapeCloseable => false;
    
    public WorldLoadingMenu(World loadingWorld, WorldSave save)
    {
        Console.WriteLine($"Loading Save Data, {save.Information.WorldSize}, {JsonConvert.SerializeObject(save.Information)}, {save.ChunkData.Count}");
        // The progress callback runs on the worker thread, so _loadingState is written there and
        // read by Render.
        _loadingTask = Task.Run(() =>
        {
            loadingWorld.LoadOrGenerateWorld(save, OnLoadingUpdate);
        });
    }

    public override void Render(float timeDelta)
    {
        if(_loadingTask.Status == TaskStatus.Created)
            _loadingTask.Start();
        
        // Rethrows a failed load on the render thread, so a failure is not silently lost.
        if (_loadingTask.Exception != null)
            throw _loadingTask.Exception;
        
        // Returns before building any elements, so the closing frame draws nothing from this menu.
        if (_loadingState == "Complete" && World.Instance != null)
        {
            UIManager.CloseUIMenu();
            Input.ChangeCursorLock(true);
            return;
        }

        UIManager.StartMenu();
        UIManager.MenuPosition(UIManager.ScreenSize / 2, CenterPoint.Center);
        UIManager.MenuScale(100);
        
        UIManager.AddUIElement(new TextElement(Vector2.Zero, 0, Color4.White, Font.DefaultFont, _loadingState, 0.4f, TextElement.TextAlignment.Center));
        // The angle grows by 90 per second of _timeSinceStarted and is negated, which reverses the
        // spin direction.
        UIManager.AddUIElement(new ImageElement(new Vector2(0, -0.8f), Vector2.One, (float)(-_timeSinceStarted * 90.0), Color4.White, UISprites.Get(UISpriteID.WoodenGear)));
        
        UIManager.FinalizeMenu(UIManager.EndMenu());

        _timeSinceStarted += Time.DeltaTime;
    }

    private void OnLoadingUpdate(string state)
    {
        _loadingState = state;
    }
}
