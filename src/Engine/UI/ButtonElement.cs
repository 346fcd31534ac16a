/*
 * Makes a clickable button that is never drawn as itself; each frame it expands into a tinted
 * background image and centred text. GenerateElements reads the mouse, picks the normal, hover,
 * pressed or disabled colours, and runs the listeners when the left button is released over the
 * button. The setters and AddListener return the same instance, so configuration can be chained
 * after the constructor.
 */
using ImGuiNET;
using OpenTK.Mathematics;
using OpenTK.Windowing.GraphicsLibraryFramework;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.Engine.UI;

public class ButtonElement : UIElement, IGenerateUIElements {
    /// <summary>
    /// Colour components are given in the 0-255 range.
    /// </summary>
    private Color4 _normalColor = new Color4(46, 80, 119, 255);
    private Color4 _hoverColor = new Color4(10, 38, 88, 255);
    private Color4 _clickColor = new Color4(64, 110, 160, 255);
    private Color4 _textColor = new Color4(255, 255, 255, 255);

    private Color4 _disabledColor = new Color4(100, 100, 100, 255);
    private Color4 _disabledTextColor = new Color4(180, 180, 180, 255);
    
    /// <summary>
    /// Starts as an empty delegate, so _onClick() can be invoked with no listener added;
    /// AddListener combines delegates, so each registered action runs once per click.
    /// </summary>
    private Action _onClick = () => { };

    private string _text;
    private float _fontSize;
    private Texture _backgroundTexture;
    private bool _isDisabled;

    public ButtonElement(string text, float fontSize, Texture backgroundTexture, Vector2 position,
        Vector2 size) : base(position, size, 0, Color4.White) {
        _text = text;
        _fontSize = fontSize;
        _backgroundTexture = backgroundTexture;
    }

    /// <summary>
    /// A null argument keeps the current colour, so SetNormalColors(hoverColor: c) changes only the
    /// hover colour.
    /// </summary>
    public ButtonElement SetNormalColors(Color4? textColor = null, Color4? normalColor = null,
        Color4? hoverColor = null, Color4? clickColor = null) {
        _normalColor = normalColor ?? _normalColor;
        _hoverColor = hoverColor ?? _hoverColor;
        _clickColor = clickColor ?? _clickColor;
        _textColor = textColor ?? _textColor;
        return this;
    }

    public ButtonElement SetDisabledColors(Color4? textColor = null, Color4? backgroundColor = null) {
        _disabledColor = backgroundColor ?? _disabledColor;
        _disabledTextColor = textColor ?? _disabledTextColor;
        return this;
    }
    
    public ButtonElement AddListener(Action clicked) {
        _onClick += clicked;
        return this;
    }

    public ButtonElement SetDisabled(bool disabled) {
        _isDisabled = disabled;
        return this;
    }

    /// <summary>
    /// The click is detected only here, so a button that is not generated in a frame cannot fire in
    /// that frame.
    /// </summary>
    public UIElement[] GenerateElements(float scale) {
        var bgColor = _normalColor;
        var textColor = _textColor;
        bool click = false;
        if (!_isDisabled && IsCursorHovering() && !ImGui.GetIO().WantCaptureMouse) {
            bgColor = _hoverColor;
            // Holding the button shows the click colour; only the release frame fires, so a press
            // released off the button does nothing.
            if (Input.Mouse(MouseButton.Left)) bgColor = _clickColor;
            else if (Input.MouseUp(MouseButton.Left)) click = true;
        } else if (_isDisabled) {
            bgColor = _disabledColor;
            textColor = _disabledTextColor;
        }

        if (click) _onClick();

        // Both parts share Position, which UIMenu.Complete has already scaled when this runs from
        // FinalizeMenu, so only the font size is multiplied by scale here.
        return new UIElement[] {
            new ImageElement(Position, Size, 0, bgColor, _backgroundTexture),
            new TextElement(Position, 0, textColor, Font.DefaultFont, _text, _fontSize * scale, TextElement.TextAlignment.Center)
        };
    }
}
