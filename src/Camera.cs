/*
 * Builds the combined view and projection matrix from the camera's position, rotation and field of
 * view in degrees.
 */
using OpenTK.Mathematics;

namespace VoxelGame
{
    public class Camera
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public float Fov;

        public Matrix4 GenerateMatrix(Vector2i screenSize)
        {
            Matrix4 translation = Matrix4.CreateTranslation(Vector3.Zero - Position);
            Matrix4 rotation = new Matrix4();
            Matrix4.CreateFromQuaternion(ref Rotation, out rotation);
            // Row vectors apply translation first, then rotation, then projection.
            return translation * rotation * Math.CreatePerspective(Fov, screenSize);
        }
    }
}
