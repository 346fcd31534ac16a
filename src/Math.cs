/*
 * Turns a field of view in degrees and a screen size in pixels into OpenTK projection matrices.
 */
using OpenTK.Mathematics;

namespace VoxelGame
{
    public class Math
    {
        public static Matrix4 CreatePerspective(float fov, Vector2i screenSize, float nearClipping = 0.01f, float farClipping = 1000)
        {
            // The float cast avoids integer division, so 1920 by 1080 gives an aspect of 1.78, not
            // 1.
            return Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(fov), (float)screenSize.X / screenSize.Y, nearClipping, farClipping);
        }

        public static Matrix4 CreateOrthographic(Vector2i screenSize, float nearClipping = 0.01f, float farClipping = 1000)
        {
            return Matrix4.CreateOrthographicOffCenter(0, screenSize.X, 0, screenSize.Y, nearClipping, farClipping);
        }
    }
}
