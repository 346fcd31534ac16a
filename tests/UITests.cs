/*
 * Renders and generates text elements and a text field directly inside Game.Run. It reads private
 * state through reflection to check four things: where text is drawn, which cached text meshes
 * survive cleanup, which font the outline copies use, and whether a disabled field takes typed
 * input.
 */
using System.Collections;
using System.Reflection;

namespace VoxelGame.Tests;

/// <summary>
/// Text elements and the text field, drawn or generated directly the way UIManager.Render and the
/// menus do it.
/// </summary>
public class UITests
{
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    [Fact]
    public void AlignedTextStaysWhereItWasPlacedFrameAfterFrame()
    {
        Game.Run(() =>
        {
            // Centered text of size 10 is placed at (100,50). Over three renders, Position must
            // stay put and the private DrawPosition must stay at (90,60), so rendering must not
            // shift the text again each frame.
            var text = new TextElement(new Vector2(100, 50), 0, Color4.White, Font.DefaultFont, "ab\ncd", 10, TextElement.TextAlignment.Center);
            PropertyInfo drawn = typeof(UIElement).GetProperty("DrawPosition", Any)!;
            for (int frame = 0; frame < 3; frame++)
            {
                text.Render();
                Assert.Equal(new Vector2(100, 50), text.Position);
                Assert.Equal(new Vector2(90, 60), drawn.GetValue(text));
            }
        });
    }

    [Fact]
    public void TextMeshesAreDeletedOnceTheirTextIsNoLongerDrawn()
    {
        Game.Run(() =>
        {
            // This is the static cache of text meshes, keyed by the text string. After each
            // CleanupUnusedMeshes, only the text rendered since the previous cleanup should
            // remain.
            var meshes = (IDictionary)typeof(TextElement).GetField("_existingTextMeshes", Any)!.GetValue(null)!;
            new TextElement(Vector2.Zero, 0, Color4.White, Font.DefaultFont, "frame one", 10).Render();
            TextElement.CleanupUnusedMeshes();
            new TextElement(Vector2.Zero, 0, Color4.White, Font.DefaultFont, "frame two", 10).Render();
            TextElement.CleanupUnusedMeshes();

            Assert.False(meshes.Contains("frame one"));
            Assert.True(meshes.Contains("frame two"));
        });
    }

    [Fact]
    public void OutlinedTextDrawsEveryCopyInItsOwnFont()
    {
        Game.Run(() =>
        {
            var font = new Font("Second Font", "./Engine/Fonts/monospaceFont.png", "./Engine/Fonts/monospaceFont.txt");
            var outlined = new OutlinedTextElement(Vector2.Zero, 0, Color4.White, Color4.Black, 1, font, "hi", 10);
            Assert.All(outlined.GenerateElements(1), e => Assert.Same(font, ((TextElement)e).Font));
        });
    }

    [Fact]
    public void ADisabledFieldTakesNoTyping()
    {
        Game.Run(() =>
        {
            var state = new TextInputState { IsSelected = true, Value = "ab" };
            var changes = new List<string>();
            var field = new TextInputElement(state, "Name", 20, UISprites.Get(UISpriteID.Blank), new Vector2(100, 100), new Vector2(200, 40))
                .AddListener(changes.Add);
            // Queues 'x' as this frame's text input. The enabled field takes it once, giving "abx"
            // and one listener call. The disabled field must then leave the value unchanged.
            UIManager.AddCharacterInput('x');
            try
            {
                field.GenerateElements(1);
                field.SetDisabled(true).GenerateElements(1);
            }
            finally
            {
                // The pending input is cleared through reflection even when a step fails, so later
                // tests never see the 'x'.
                typeof(UIManager).GetProperty(nameof(UIManager.CurrentFrameTextInput))!.SetValue(null, "");
            }

            Assert.Equal("abx", state.Value);
            Assert.Equal("abx", Assert.Single(changes));
        });
    }
}
