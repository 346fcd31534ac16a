/*
 * Collects one menu's elements in local coordinates and tracks their bounding box, then maps them
 * to the screen. AddElement grows _extents to cover each element's bounds. Complete uses the
 * extents, Scale, Position and CenterPoint to move every element so that the chosen point of the
 * box lands on Position. Complete changes the elements in place, so it must follow all AddElement
 * calls.
 */
using OpenTK.Mathematics;

namespace VoxelGame.Engine.UI;

public class UIMenu {
    public Vector2 Position = Vector2.Zero;
    public float Scale = 1f;
    public List<UIElement> Elements = new List<UIElement>();
    public float Opacity = 1;
    public CenterPoint CenterPoint;

    /// <summary>
    /// Minimum X, maximum X, minimum Y and maximum Y of all bounds; these start at zero, so the box
    /// always contains the origin.
    /// </summary>
    private Vector4 _extents = Vector4.Zero;

    /// <summary>
    /// Width and height of the box; extents (-10, 50, 0, 20) give 60 by 20.
    /// </summary>
    public Vector2 Size => new Vector2(MathHelper.Abs(_extents.X) + MathHelper.Abs(_extents.Y), MathHelper.Abs(_extents.Z) + MathHelper.Abs(_extents.W));

    public void AddElement(UIElement element) {
        var bounds = element.GetBounds();
        
        if (element.Position.X + bounds.X < _extents.X) _extents.X = element.Position.X + bounds.X;
        if (element.Position.X + bounds.Y > _extents.Y) _extents.Y = element.Position.X + bounds.Y;
        if (element.Position.Y + bounds.Z < _extents.Z) _extents.Z = element.Position.Y + bounds.Z;
        if (element.Position.Y + bounds.W > _extents.W) _extents.W = element.Position.Y + bounds.W;

        Elements.Add(element);

        // This debug option adds a half-transparent overlay over each element's bounds. Its colour
        // comes from a Random seeded with Count * 5, so colours repeat from frame to frame.
        if (UIManager.ShowingElementBounds) {
            Vector2 size = new Vector2(bounds.Y - bounds.X, bounds.W - bounds.Z);
            Vector2 pos = new Vector2(element.Position.X + (bounds.X + bounds.Y) / 2, element.Position.Y + (bounds.Z + bounds.W) / 2);
            Random r = new Random((Elements.Count << 2) + Elements.Count);
            Elements.Add(new ImageElement(pos, size, 0, new Color4((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble(), 0.5f), UISprites.Get(UISpriteID.Blank)));
        }
    }

    public void Complete() {
        Vector2 pos;
        // Works out where the box's bottom-left corner goes; Center with Position (400, 300), Size
        // (200, 100) and Scale 1 gives (300, 250).
        switch (CenterPoint) {
            case CenterPoint.BottomLeft:
                pos = Position;
                break;
            case CenterPoint.BottomRight:
                pos = Position - Vector2.UnitX * Size.X * Scale;
                break;
            case CenterPoint.TopLeft:
                pos = Position - Vector2.UnitY * Size.Y * Scale;
                break;
            case CenterPoint.TopRight:
                pos = Position - Size * Scale;
                break;
            case CenterPoint.Center:
                pos = Position - Size / 2 * Scale;
                break;
            case CenterPoint.BottomCenter:
                pos = Position - Vector2.UnitX * Size / 2 * Scale;
                break;
            case CenterPoint.LeftCenter:
                pos = Position - Vector2.UnitY * Size / 2 * Scale;
                break;
            case CenterPoint.TopCenter:
                pos = Position - new Vector2(0.5f, 1) * Size * Scale;
                break;
            default:
                pos = Position;
                break;
        }
        
        
        // Subtracting the scaled minimum extents puts the box's corner, rather than the origin, at
        // pos. Elements are then scaled about the origin before being moved, and their alpha is
        // multiplied by Opacity.
        pos.X -= _extents.X * Scale;
        pos.Y -= _extents.Z * Scale;
        for(int i = 0; i < Elements.Count; i++) {
            Elements[i].Position *= Scale;
            Elements[i].Size *= Scale;
            Elements[i].Position += pos;
            Elements[i].Color.A *= Opacity;
        }
    }
}
