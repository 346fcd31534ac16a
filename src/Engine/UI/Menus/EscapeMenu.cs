/*
 * Builds the in-game pause menu every frame as a centred column of three buttons. Resume closes
 * the menu, Settings is shown but disabled, and Save and Exit passes control to the current world.
 */
using VoxelGame.Engine.Chunks;
using OpenTK.Mathematics;

namespace VoxelGame.Engine.UI.Menus;

public class EscapeMenu : IUIMenu
{
    public override void Close()
    {
        // Closing the menu returns control to gameplay, so the cursor is locked again.
        Input.ChangeCursorLock(true);
    }

    public override void Render(float timeDelta)
    {
        UIManager.StartMenu();
        UIManager.MenuPosition(UIManager.ScreenSize / 2, CenterPoint.Center);
        UIManager.MenuScale(100);

        UIManager.AddUIElement(new ButtonElement("Resume", 0.375f, UISprites.Get(UISpriteID.Blank), new Vector2(0, 1), new Vector2(5, 0.75f))
        .AddListener(UIManager.CloseUIMenu));

        UIManager.AddUIElement(new ButtonElement("Settings", 0.375f, UISprites.Get(UISpriteID.Blank), new Vector2(0, 0), new Vector2(5, 0.75f))
            .SetDisabled(true));
        
        UIManager.AddUIElement(new ButtonElement("Save and Exit", 0.375f, UISprites.Get(UISpriteID.Blank), new Vector2(0, -1), new Vector2(5, 0.75f))
        .AddListener(() =>
        {
            // The null-conditional call makes this button do nothing when no world instance
            // exists.
            World.Instance?.SaveAndExit();
        }));

        
        
        UIManager.FinalizeMenu(UIManager.EndMenu());
    }
}
