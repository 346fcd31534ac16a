/*
 * Draws a string as one mesh of textured quads, one quad per visible character, sampled from the
 * font's texture. Meshes are built in units of one letter cell and cached in a static dictionary
 * keyed by the text. Every element showing the same string shares the same mesh. Render marks each
 * key it uses, and CleanupUnusedMeshes deletes meshes that no element has rendered since the
 * previous cleanup. FontSize is copied into Size, and the alignment shifts the draw origin rather
 * than Position.
 */
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Shaders;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;

namespace VoxelGame.Engine.UI;

public class TextElement : UIElement
{
    public enum TextAlignment
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }
    
    public Font Font { get; private set; }
    public string Text { get; private set; }
    public float FontSize { get; private set; }
    public TextAlignment Alignment { get; private set; }

    /// <summary>
    /// Set during Render from the cached mesh, so IndexCount matches the current text only after
    /// Render has run.
    /// </summary>
    private int _textIndexCount;
    protected override int IndexCount => _textIndexCount;

    /// <summary>
    /// Drawn at the aligned origin; Position itself stays where the element was placed.
    /// </summary>
    protected override Vector2 DrawPosition => CalculateAlignment();

    /// <summary>
    /// Keyed by Text alone. A mesh stays alive across frames until a cleanup pass finds it unused.
    /// </summary>
    private static Dictionary<string, Mesh> _existingTextMeshes = new();
    /// <summary>
    /// Text values rendered since the last cleanup; emptied at the end of each cleanup.
    /// </summary>
    private static HashSet<string> _textMeshesUsedThisFrame = new();
    
    public TextElement(Vector2 position, float rotation, Color4 color, Font font, string text, float fontSize = 20, TextAlignment alignment = TextAlignment.TopLeft) : base(position, Vector2.One, rotation, color)
    {
        Font = font;
        Text = text;
        FontSize = fontSize;
        Size = Vector2.One * FontSize;
        Alignment = alignment;
    }

    /// <summary>
    /// The keys are copied first because entries are removed during the loop. If cleanup runs
    /// before any Render in a frame, every mesh is deleted and rebuilt on its next use.
    /// </summary>
    public static void CleanupUnusedMeshes()
    {
        string[] textMeshes = _existingTextMeshes.Keys.ToArray();
        for (int i = 0; i < textMeshes.Length; i++)
        {
            if (_textMeshesUsedThisFrame.Contains(textMeshes[i]))
                continue;
            
            OpenGLGen.DeleteMesh(_existingTextMeshes[textMeshes[i]]);
            _existingTextMeshes.Remove(textMeshes[i]);
        }

        _textMeshesUsedThisFrame.Clear();
    }

    public TextElement SetPosition(Vector2 newPosition)
    {
        Position = newPosition;
        return this;
    }

    public TextElement Offset(Vector2 offset)
    {
        Position += offset;
        return this;
    }

    public TextElement SetText(string text)
    {
        Text = text;
        return this;
    }

    /// <summary>
    /// Size must follow FontSize because alignment and bounds read the letter size from Size.X.
    /// </summary>
    public TextElement SetFontSize(int size)
    {
        FontSize = size;
        Size = Vector2.One * FontSize;
        return this;
    }

    public TextElement SetTextAlignment(TextAlignment alignment)
    {
        Alignment = alignment;
        return this;
    }

    public TextElement SetColor(Color4 color)
    {
        Color = color;
        return this;
    }
    
    public TextElement Duplicate()
    {
        return new TextElement(Position, Rotation, Color, Font, Text, FontSize, Alignment);
    }
    
    /// <summary>
    /// Each glyph is a 1 by 1 quad whose top-left corner is at (column, -line). For example, the
    /// third character on the second line spans x from 2 to 3 and y from -1 to -2. Control
    /// characters add no quad, and '\n' moves to column 0 of the next line.
    /// </summary>
    private Mesh GenerateTextMesh()
    {
        int lines = 0;
        int currentLetterIndex = 0;
        
        var verticies = new List<UIManager.UIVertex>();
        var indicies = new List<uint>();
        
        float letterWidth = 1f;
        float letterHeight = 1f;
        
        foreach (char c in Text)
        {
            if (char.IsControl(c))
            {
                if(c == '\n')
                {
                    lines++;
                    currentLetterIndex = 0;
                }
                continue;
            }
            
            // Indices are relative to the quad's first vertex. Vertices are added as top-right,
            // top-left, bottom-left, bottom-right, so the two triangles are (0,1,2) and (2,3,0).
            uint firstVertexIndex = (uint)verticies.Count;
            
            indicies.Add(firstVertexIndex);
            indicies.Add(firstVertexIndex + 1);
            indicies.Add(firstVertexIndex + 2);
            
            indicies.Add(firstVertexIndex + 2);
            indicies.Add(firstVertexIndex + 3);
            indicies.Add(firstVertexIndex);
            
            (var uvTopLeft, var uvBottomRight) = Font.GetCharacterPosition(c);
            
            var lt = new Vector2(letterWidth * currentLetterIndex, -letterHeight * lines);
            var rb = new Vector2(letterWidth * (currentLetterIndex + 1), -letterHeight * (lines + 1));
            
            //Top Right
            verticies.Add(
                new UIManager.UIVertex(
                    new Vector2(rb.X, lt.Y),
                    new Vector2(uvBottomRight.X, uvTopLeft.Y)
                )
            );
            
            //Top Left
            verticies.Add(
                new UIManager.UIVertex(
                    new Vector2(lt.X, lt.Y),
                    new Vector2(uvTopLeft.X, uvTopLeft.Y)
                )
            );
            
            //Bottom Left
            verticies.Add(
                new UIManager.UIVertex(
                    new Vector2(lt.X, rb.Y),
                    new Vector2(uvTopLeft.X, uvBottomRight.Y)
                )
            );
            
            //Bottom Right
            verticies.Add(
                new UIManager.UIVertex(
                    new Vector2(rb.X, rb.Y),
                    new Vector2(uvBottomRight.X, uvBottomRight.Y)
                )
            );
            
            currentLetterIndex++;
        }
        
        return OpenGLGen.UploadMesh(verticies.ToArray(), UIManager.QuadAttributes, indicies.ToArray(), UIManager.Shaders["Image"]);
    }

    /// <summary>
    /// Moves the origin so the chosen corner of the text block lands on Position; the mesh extends
    /// right and down from its origin. For example, "hi" at size 20 measures 40 by 20, so
    /// BottomRight gives Position + (-40, 20).
    /// </summary>
    private Vector2 CalculateAlignment()
    {
        Vector2 dims = CalculateUnscaledSize() * Size.X;
        
        Vector2 offset = Vector2.Zero;
        switch (Alignment)
        {
            case TextAlignment.TopRight:
                offset = Vector2.UnitX * -dims;
                break;
            case TextAlignment.BottomLeft:
                offset = Vector2.UnitY * dims;
                break;
            case TextAlignment.BottomRight:
                offset = Vector2.UnitX * -dims + Vector2.UnitY * dims;
                break;
            case TextAlignment.Center:
                offset = Vector2.UnitX * -dims / 2 + Vector2.UnitY * dims / 2;
                break;
        }
        
        return Position + offset;
    }

    private Vector2 CalculateUnscaledSize()
    {
        // Uses the same line and width counting as the mesh layout, so the measured size matches
        // the generated quads.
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
    /// Returns (left, right, bottom, top) without adding Position, using the same offsets as
    /// CalculateAlignment.
    /// </summary>
    public override Vector4 GetBounds()
    {
        Vector2 dims = CalculateUnscaledSize() * Size.X;

        Vector2 offset = Vector2.Zero;
        switch (Alignment)
        {
            case TextAlignment.TopRight:
                offset = Vector2.UnitX * -dims;
                break;
            case TextAlignment.BottomLeft:
                offset = Vector2.UnitY * dims;
                break;
            case TextAlignment.BottomRight:
                offset = Vector2.UnitX * -dims + Vector2.UnitY * dims;
                break;
            case TextAlignment.Center:
                offset = Vector2.UnitX * -dims / 2 + Vector2.UnitY * dims / 2;
                break;
        }

        return new Vector4(offset.X, dims.X + offset.X , offset.Y - dims.Y, offset.Y);
    }

    /// <summary>
    /// Binds the font texture, fetches or builds the mesh, records its index count and leaves its
    /// VAO bound. The returned shader is the one the caller draws with.
    /// </summary>
    public override Shader Render()
    {
        Shader textShader = UIManager.Shaders["Image"];

        //Bind the font texture
        textShader.Use();
        textShader.ModifyTexture("albedo", Font.Texture.TextureId, TextureTarget.Texture2D);
        
        // The first use of a text value uploads a new mesh, and later elements with the same text
        // reuse it.
        if (!_existingTextMeshes.TryGetValue(Text, out Mesh? mesh))
        {
            mesh = GenerateTextMesh();
            _existingTextMeshes.Add(Text, mesh);
        }
        
        _textIndexCount = mesh.Indicies;
        
        // Registering the key keeps CleanupUnusedMeshes from deleting this mesh after the frame.
        if(!_textMeshesUsedThisFrame.Contains(Text))
            _textMeshesUsedThisFrame.Add(Text);

        //Bind text VAO
        GL.BindVertexArray(mesh.VAO);

        return textShader;
    }
    
}
