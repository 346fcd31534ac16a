/*
 * Draws the title screen every frame as two separate menus: a left-hand column with the game name
 * and four buttons, and a bottom-right block of small white text. While the menu is shown, it
 * slowly yaws the global camera so the scene behind it turns. Only the Single Player and Exit
 * buttons react; Multiplayer and Settings are built disabled.
 */
using VoxelGame.Engine.Rendering;
using OpenTK.Mathematics;
using OpenTK.Windowing.GraphicsLibraryFramework;

namespace VoxelGame.Engine.UI.Menus;

public class MainMenu : IUIMenu
{
    /// <summary>
    /// Render time accumulated across frames, used to drive the camera spin.
    /// </summary>
    private float _time;

    public override bool IsEscapeCloseable => false;

    public override void Render(float timeDelta)
    {
        _time += timeDelta;
        // The yaw advances 4 degrees per unit of accumulated time, so with timeDelta in seconds
        // one full turn takes 90 seconds.
        Renderer.GlobalCamera.Rotation = Quaternion.FromEulerAngles(new Vector3(0, MathHelper.DegreesToRadians(_time * 4.0f), 0f));
        
        UIManager.StartMenu();
        UIManager.MenuPosition(Vector2.UnitX * 50 + Vector2.UnitY * UIManager.ScreenSize.Y / 2, CenterPoint.LeftCenter);
        UIManager.MenuScale(100);
        
        // The title sits one row above the first button, and the buttons follow at y = 0, -1, -2
        // and -3.
        UIManager.AddUIElement(new TextElement(new Vector2(0, 1), 0, new Color4(250, 174, 62, 255), Font.DefaultFont, ApplicationDetails.GameName, 0.75f, TextElement.TextAlignment.Center));

        UIManager.AddUIElement(new ButtonElement("Single Player", 0.375f, UISprites.Get(UISpriteID.Blank), new Vector2(0, 0), new Vector2(5, 0.75f))
            .AddListener(() =>
            {
                UIManager.ShowUIWindow(new WorldSelectionScreen());
            }));
        
        UIManager.AddUIElement(new ButtonElement("Multiplayer", 0.375f, UISprites.Get(UISpriteID.Blank), new Vector2(0, -1), new Vector2(5, 0.75f))
            .SetDisabled(true));
        
        UIManager.AddUIElement(new ButtonElement("Settings", 0.375f, UISprites.Get(UISpriteID.Blank), new Vector2(0, -2), new Vector2(5, 0.75f))
            .SetDisabled(true));
        
        UIManager.AddUIElement(new ButtonElement("Exit", 0.375f, UISprites.Get(UISpriteID.Blank), new Vector2(0, -3), new Vector2(5, 0.75f))
        .AddListener(() =>
        {
            WindowManager.TriggerClose();
        }));
        
        UIManager.FinalizeMenu(UIManager.EndMenu());
        
        //Version
        UIManager.StartMenu();
        // This second StartMenu/EndMenu pair gives the text block its own anchor at the right
        // edge, separate from the button column.
        UIManager.MenuPosition(new Vector2(UIManager.ScreenSize.X - 50, 50), CenterPoint.BottomRight);
        UIManager.MenuScale(100);

        UIManager.AddUIElement(new TextElement(new Vector2(0, 0.5f), 0, Color4.White, Font.DefaultFont, "Version 0.5a", 0.25f, TextElement.TextAlignment.BottomRight));
        UIManager.AddUIElement(new TextElement(new Vector2(0, 0), 0, Color4.White, Font.DefaultFont, ApplicationDetails.Copyright, 0.25f, TextElement.TextAlignment.BottomRight));
        
        UIManager.FinalizeMenu(UIManager.EndMenu());
    }
}
