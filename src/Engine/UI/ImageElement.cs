/*
 * Draws a tinted, textured quad. Render binds the "Image" shader, the texture and the shared quad
 * mesh, then returns the shader so that UIManager can set the transform and draw. The Set methods
 * and Duplicate return new elements and leave this one unchanged.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Shaders;

namespace VoxelGame.Engine.UI;

public class ImageElement : UIElement {
    public Texture Texture;

    public ImageElement(Vector2 position, Vector2 size, float rotation, Color4 color, Texture texture) : base(
        position, size, rotation, color) {
        Texture = texture;
    }

    public ImageElement SetPosition(Vector2 newPosition) {
        return new ImageElement(newPosition, Size, Rotation, Color, Texture);
    }

    public ImageElement SetSize(Vector2 newSize) {
        return new ImageElement(Position, newSize, Rotation, Color, Texture);
    }

    public ImageElement Duplicate() {
        return new ImageElement(Position, Size, Rotation, Color, Texture);
    }

    /// <summary>
    /// Nothing is drawn here; RenderQuad draws with the mesh bound below.
    /// </summary>
    public override Shader? Render() {
        var shader = UIManager.Shaders["Image"];
        shader.Use();
        shader.ModifyTexture("albedo", Texture.TextureId, Texture.Target);
        GL.BindVertexArray(UIManager.Meshes["Image"].VAO);
        return shader;
    }
}
