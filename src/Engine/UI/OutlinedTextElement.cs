/*
 * Produces outlined text by expanding into five TextElements: four copies in the outline colour,
 * each shifted diagonally by OutlineWidth, and the real text drawn on top. The scale passed to
 * GenerateElements multiplies both the offsets and the font size. GetBounds works out the text's
 * extent from its characters and alignment alone.
 */
using OpenTK.Mathematics;

namespace VoxelGame.Engine.UI;

public class OutlinedTextElement : UIElement, IGenerateUIElements
{
    public Font Font { get; private set; }
    public string Text { get; private set; }
    public float FontSize { get; private set; }
    public TextElement.TextAlignment Alignment { get; private set; }

    public Color4 OutlineColor { get; private set; }
    public float OutlineWidth { get; private set; }
    /// <summary>
    /// FontSize is copied into Size so that GetBounds can read the letter size from Size.X.
    /// </summary>
    public OutlinedTextElement(Vector2 position, float rotation, Color4 color, Color4 outlineColor, float outlineWidth, Font font, string text, float fontSize = 20, TextElement.TextAlignment alignment = TextElement.TextAlignment.TopLeft) : base(position, Vector2.One, rotation, color)
    {
        Font = font;
        Text = text;
        FontSize = fontSize;
        Size = Vector2.One * FontSize;
        Alignment = alignment;
        
        OutlineColor = outlineColor;
        OutlineWidth = outlineWidth;
    }
    
    public UIElement[] GenerateElements(float scale)
    {
        // The main text comes last so it covers the outline copies. With OutlineWidth 2 and scale
        // 1.5, the copies sit 3 units off in each diagonal direction.
        return new UIElement[]
        {
            new TextElement(Position + new Vector2(OutlineWidth, OutlineWidth) * scale, 0, OutlineColor, Font, Text, FontSize * scale, Alignment),
            new TextElement(Position + new Vector2(-OutlineWidth, OutlineWidth) * scale, 0, OutlineColor, Font, Text, FontSize * scale, Alignment),
            new TextElement(Position + new Vector2(OutlineWidth, -OutlineWidth) * scale, 0, OutlineColor, Font, Text, FontSize * scale, Alignment),
            new TextElement(Position + new Vector2(-OutlineWidth, -OutlineWidth) * scale, 0, OutlineColor, Font, Text, FontSize * scale, Alignment),
            new TextElement(Position, 0, Color, Font, Text, FontSize * scale, Alignment)
        };
    }

    /// <summary>
    /// Returns the widest line in characters and the number of lines. Control characters take no
    /// width, and only '\n' starts a new line. For "ab\ncde" this gives (3, 2); an empty string
    /// gives (0, 0).
    /// </summary>
    public Vector2 CalculateUnscaledSize()
    {
        int lines = Text.Length > 0 ? 1 : 0;
        int maxLength = 0;
        int currentLength = 0;

        foreach (char c in Text)
        {
            if (char.IsControl(c))
            {
                if (c == '\n')
                {
                    lines += 1;
                    currentLength = 0;
                }
            }
            else
            {
                currentLength += 1;
                if (currentLength > maxLength)
                    maxLength = currentLength;
            }
        }

        return new(maxLength, lines);
    }
    
    /// <summary>
    /// Returns (left, right, bottom, top) without adding Position. With "ab\ncde" and Size.X 10,
    /// dims is (30, 20). Center gives offset (-15, 10) and bounds (-15, 15, -10, 10), while TopLeft
    /// gives (0, 30, -20, 0).
    /// </summary>
    public override Vector4 GetBounds()
    {
        
        Vector2 dims = CalculateUnscaledSize() * Size.X;
        
        Vector2 offset = Vector2.Zero;
        switch (Alignment)
        {
            case TextElement.TextAlignment.TopRight:
                offset = Vector2.UnitX * -dims;
                break;
            case TextElement.TextAlignment.BottomLeft:
                offset = Vector2.UnitY * dims;
                break;
            case TextElement.TextAlignment.BottomRight:
                offset = Vector2.UnitX * -dims + Vector2.UnitY * dims;
                break;
            case TextElement.TextAlignment.Center:
                offset = Vector2.UnitX * -dims / 2 + Vector2.UnitY * dims / 2;
                break;
        }
        
        return new Vector4(offset.X, dims.X + offset.X , offset.Y - dims.Y, offset.Y);
    }
}
