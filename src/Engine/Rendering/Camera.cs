using OpenTK.Mathematics;

namespace VoxelGame.Engine.Rendering
{
    /// <summary>
    /// A class that handles the representation of a camera
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// The position of the camera in space
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// The rotation of the camera
        /// </summary>
        public Quaternion Rotation;
        /// <summary>
        /// The Field of View of the camera
        /// </summary>
        public float Fov;

        /// <summary>
        /// Whether the camera is Orthographic
        /// </summary>
        public bool IsOrthographic { get; }

        /// <summary>
        /// Generates the view-projection matrix from the camera's properties
        /// </summary>
        /// <returns>A Matrix4</returns>
        public Matrix4 GenerateViewProjectionMatrix(Vector2i screenSize)
        {
            // OpenTK uses row vectors, so the left matrix applies first: view, then projection.
            return GenerateViewMatrix() * GenerateProjectionMatrix(screenSize);
        }

        /// <summary>
        /// Generates the view-matrix from the camera's properties
        /// </summary>
        /// <returns>A Matrix4</returns>
        public Matrix4 GenerateViewMatrix()
        {
            var translationMatrix = Matrix4.CreateTranslation(Vector3.Zero - Position);
            var rotationMatrix = Matrix4.CreateFromQuaternion(Rotation);

            // Translation comes before rotation, so the world is moved to the camera origin and
            // then rotated about it. Swapping the order would rotate around the world origin
            // instead.
            return translationMatrix * rotationMatrix;
        }

        /// <summary>
        /// Generates the projection-matrix from the camera's properties
        /// </summary>
        /// <param name="screenSize">The current screen size</param>
        /// <returns>A Matrix4</returns>
        public Matrix4 GenerateProjectionMatrix(Vector2i screenSize)
        {
            // The orthographic path ignores screenSize and uses the area and planes fixed at
            // construction.
            if (IsOrthographic == false)
                return CreatePerspective(Fov, screenSize);
            else
                return CreateOrthographic(_orthographicArea, _nearPlane, _farPlane);
        }

        /// <summary>
        /// Generates a view matrix that is rounded to the nearest pixel in the world-space. This is used for shadow maps to prevent shimmering/jittering.
        /// </summary>
        /// <param name="pixelShadowScale">The scale of the pixelated area</param>
        /// <returns>A Matrix4</returns>
        public Matrix4 GeneratePixelShadowMatrix(int pixelShadowScale)
        {
            // Snapping the scaled position to whole numbers keeps the shadow view moving in steps
            // of 1/pixelShadowScale world units. For example, scale 16 and X 2.03 gives
            // round(32.48)/16 = 2.0, so the offset is -0.03. A scale of zero divides by zero.
            return Matrix4.CreateTranslation((Vector3)(RoundVector((Vector3d)Position * pixelShadowScale) / pixelShadowScale) - Position) * Matrix4.CreateFromQuaternion(Rotation.Inverted());
        }

        /// <summary>
        /// Rounding is done in double precision, so large positions multiplied by the scale lose no
        /// fraction before the division.
        /// </summary>
        private Vector3d RoundVector(Vector3d vector)
        {
            return new(MathHelper.Round(vector.X), MathHelper.Round(vector.Y), MathHelper.Round(vector.Z));
        }

        private readonly Vector4 _orthographicArea;
        private readonly float _nearPlane;
        private readonly float _farPlane;

        /// <summary>
        /// Creates a new perspective camera
        /// </summary>
        public Camera()
        {
            // The orthographic fields stay zero here, which is harmless because the perspective
            // path never reads them.
            IsOrthographic = false;
        }

        /// <summary>
        /// Creates a new orthographic camera
        /// </summary>
        /// <param name="orthographicArea">The dimensions of the cameras view</param>
        /// <param name="nearPlane">The nearest point the camera can render</param>
        /// <param name="farPlane">The furthest point the camera can render</param>
        public Camera(Vector4 orthographicArea, float nearPlane, float farPlane)
        {
            _orthographicArea = orthographicArea;
            _nearPlane = nearPlane;
            _farPlane = farPlane;
            IsOrthographic = true;
        }

        private static Matrix4 CreatePerspective(float fov, Vector2i screenSize, float nearClipping = 0.01f, float farClipping = 1000.0f)
        {
            // Aspect ratio is width over height. A zero height makes the aspect infinite, and a
            // zero width makes it zero; either gives an unusable projection.
            return Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(fov), (float)screenSize.X / screenSize.Y, nearClipping, farClipping);
        }

        /// <summary>
        /// No method in this class calls this overload.
        /// </summary>
        private static Matrix4 CreateOrthographic(Vector2i screenSize, float nearClipping = 0.01f, float farClipping = 1000.0f)
        {
            return Matrix4.CreateOrthographicOffCenter(0, screenSize.X, 0, screenSize.Y, nearClipping, farClipping);
        }

        private static Matrix4 CreateOrthographic(Vector4 area, float nearClipping, float farClipping)
        {
            // The vector packs left, right, bottom and top, in that order.
            return Matrix4.CreateOrthographicOffCenter(area.X, area.Y, area.Z, area.W, nearClipping, farClipping);
        }
    }
}
