using ImGuiNET;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Engine.Shaders;

namespace VoxelGame.Engine.UI;

/// <summary>
/// Position is the centre and Size the full extent, both in screen pixels with the origin at the
/// bottom-left.
/// </summary>
public class UIElement {
    public Vector2 Position;
    public Vector2 Size;
    public float Rotation;
    public Color4 Color;
    
    /// <summary>
    /// 6 indices for the two quad triangles.
    /// </summary>
    protected virtual int IndexCount => 6;

    /// <summary>
    /// Where the quad is drawn; elements whose origin is not their centre override it.
    /// </summary>
    protected virtual Vector2 DrawPosition => Position;

    public UIElement(Vector2 position, Vector2 size, float rotation, Color4 color) {
        Position = position;
        Size = size;
        Rotation = rotation;
        Color = color;
    }

    internal void RenderQuad(Shader shader, Vector2 screenSize) {
        // Sizes and rotates the quad in pixels, then maps pixels to normalised device coordinates,
        // the range -1 to 1. For example, on an 800-wide screen, X = 400 maps to 0 and a width of
        // 200 scales to 0.5.
        var model = Matrix4.CreateScale(Size.X, Size.Y, 1f)
                    * Matrix4.CreateRotationZ(MathHelper.DegreesToRadians(Rotation))
                    * Matrix4.CreateScale(2 / screenSize.X, 2 / screenSize.Y, 1f)
                    * Matrix4.CreateTranslation(DrawPosition.X / screenSize.X * 2 - 1, DrawPosition.Y / screenSize.Y * 2 - 1, 0f);
        
        shader.SetViewProjectionMatrix(Matrix4.Identity);
        shader.SetModelTransform(model);
        shader.SetColor("tint", Color);
        GL.DrawElements(PrimitiveType.Triangles, IndexCount, DrawElementsType.UnsignedInt, 0);
    }

    public virtual Shader? Render() => null;

    public virtual Vector4 GetBounds() {
        return new Vector4(-Size.X / 2, Size.X / 2, -Size.Y / 2, Size.Y / 2);
    }

    public bool IsCursorHovering() {
        if (ImGui.GetIO().WantCaptureMouse) return false;
        var screenPos = Input.MousePosition();
        // Inclusive centre-based rectangle test. The mouse position must use the same bottom-left
        // pixel space.
        return (Position.X - Size.X / 2 <= screenPos.X && Position.Y - Size.Y / 2 <= screenPos.Y && Position.X + Size.X / 2 >= screenPos.X && Position.Y + Size.Y / 2 >= screenPos.Y);
    }
}
