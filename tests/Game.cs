using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Desktop;
using VoxelGame.Engine.Rendering;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoxelGame.Tests;

/// <summary>
/// Runs test bodies on one thread that owns a window and its OpenGL context (no ImGui), after the
/// same load steps the game's start takes: sprites, renderer, UI. Paths are relative to the output
/// folder, as when the game runs.
/// </summary>
public static class Game
{
    private static readonly BlockingCollection<Action> _work = new();

    static Game()
    {
        var ready = new ManualResetEventSlim();
        Exception? failure = null;
        new Thread(() =>
        {
            try
            {
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                new GameWindow(new GameWindowSettings(), new NativeWindowSettings
                {
                    APIVersion = new Version(4, 4), Profile = ContextProfile.Core,
                    Flags = ContextFlags.ForwardCompatible, ClientSize = new Vector2i(640, 360)
                });
                UISprites.Initialize();
                new Renderer().Resize(new Vector2i(640, 360));
                UIManager.Initialize();
            }
            catch (Exception e) { failure = e; }
            ready.Set();
            foreach (Action action in _work.GetConsumingEnumerable()) action();
        }) { IsBackground = true }.Start();
        ready.Wait();
        if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
    }

    /// <summary>Runs the body on the GL thread and rethrows what it throws.</summary>
    public static void Run(Action body)
    {
        Exception? failure = null;
        using var done = new ManualResetEventSlim();
        _work.Add(() =>
        {
            try { body(); }
            catch (Exception e) { failure = e; }
            done.Set();
        });
        done.Wait();
        if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
    }

    /// <summary>
    /// A new world made the way "Create World" makes it (on the GL thread), after the previous one
    /// was unloaded as "Save and Exit" does. Frames then run with the UI hidden (F1): the tests have
    /// no ImGui context for its hover checks.
    /// </summary>
    public static World NewWorld(int seed, int size = 4, string name = "Test World")
    {
        if (World.Instance != null) GlobalEvents.OnWorldUnloading(World.Instance);
        UIManager.UIShown = false;
        World world = new();
        world.LoadOrGenerateWorld(new WorldSave
        {
            Information = new() { Name = name, SaveName = name.Replace(' ', '_'), WorldSize = size, WorldSeed = seed }
        }, _ => { });
        return world;
    }

    public static Block B(Identifier id) => BlockManager.GetBlockByIdentifier(id);

    public static Item I(Identifier id) => ItemManager.GetItemByIdentifier(id)!;

    public static Identifier At(Vector3i cell)
    {
        World.Instance!.GetBlock(cell, out Block? block);
        return block!.Identifier;
    }

    /// <summary>Plays frames of the given length through the renderer, as the window does.</summary>
    public static void Frames(int count, double seconds = 0.02)
    {
        for (int i = 0; i < count; i++) Renderer.Instance!.Render(seconds);
    }
}
