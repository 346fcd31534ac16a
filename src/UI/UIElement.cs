using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Rendering;
using VoxelGame.Shaders;

namespace VoxelGame.UI
{
    public class UIElement
    {
        public Vector2 Position = Vector2.Zero;
        public Vector2 Size = Vector2.Zero;
        public float Rotation = 0;
        public Color4 Color = Color4.White;

        /// <summary>
        /// Index count passed to DrawElements; 6 indices make one quad.
        /// </summary>
        protected virtual int Triangle_Count { get { return 6; } }

        public UIElement(Vector2 position, Vector2 size, float rotation, Color4 color)
        {
            Position = position; Size = size; Rotation = rotation; Color = color;
        }

        internal void RenderQuad(Shader shader, Vector2 screenSize)
        {
            // Scales to the pixel size and rotates there, then scales pixels to clip space (twice
            // the screen fraction), then maps the pixel Position to -1..1. For example, width 800
            // and x 400 give 0.
            Matrix4 transform = Matrix4.CreateScale(Size.X, Size.Y, 1) * Matrix4.CreateRotationZ(MathHelper.DegreesToRadians(Rotation)) * Matrix4.CreateScale(2 / screenSize.X, 2 / screenSize.Y, 1) * Matrix4.CreateTranslation(Position.X / screenSize.X * 2 - 1, Position.Y / screenSize.Y * 2 - 1, 0);

            shader.SetViewMatrix(Matrix4.Identity);
            shader.SetTransform(transform);

            shader.SetColor("tint", Color);

            // Draws from the start of the currently bound index buffer.
            GL.DrawElements(PrimitiveType.Triangles, Triangle_Count, DrawElementsType.UnsignedInt, 0);
        }

        public virtual Shader Render()
        {
            // This can be overriden to provide quad rendering functionality;
            return null;
        }
    }
}
