/*
 * Draws like ImageElement but uses the "ImageProgressive" shader, passing ShownAmount's X and Y as
 * the progressX and progressY uniforms, and it reuses the "Image" quad mesh.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Shaders;

namespace VoxelGame.Engine.UI;

public class SliderImageElement : ImageElement {
    public Vector2 ShownAmount;

    public SliderImageElement(Vector2 position, Vector2 size, float rotation, Color4 color, Texture texture, Vector2 shownAmount) : base(position, size, rotation, color, texture) {
        ShownAmount = shownAmount;
    }

    public override Shader? Render() {
        var shader = UIManager.Shaders["ImageProgressive"];
        shader.Use();
        shader.ModifyTexture("albedo", Texture.TextureId, Texture.Target);
        shader.SetFloat("progressX", ShownAmount.X);
        shader.SetFloat("progressY", ShownAmount.Y);

        GL.BindVertexArray(UIManager.Meshes["Image"].VAO);
        return shader;
    }
}
