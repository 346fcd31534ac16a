/*
 * A block entity for a wooden shaft. It carries mechanical power along one axis and draws a
 * spinning shaft model. The constructor turns the rotation byte into an axis index and caches the
 * angles for that axis. It then registers the shaft with MechanicalEnergySystem as a transport
 * linking the two cells ahead and behind it. MechanicalPowerTick stores the received power level
 * as the spin speed that Render uses, and OnDestroyed removes the registration.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;

namespace VoxelGame.BaseGame.Blocks.Mechanical
{
    public class WoodenShaftBlockEntity : BlockEntity, IRenderingBlockEntity, IMechanicalSystem
    {
        private Vector2 _cachedRotation = Vector2.Zero;

        /// <summary>
        /// This model is shared by all shafts and is loaded on the first Render call.
        /// </summary>
        private static MeshModel? _shaftModel;

        public WoodenShaftBlockEntity(Vector3i blockPosition, byte rotation) : base(blockPosition, rotation)
        {
            // Dividing by 4 gives the axis index. For example, rotation 9 becomes 2, whose forward
            // direction is -X, so the shaft links the cells at -X and +X. The base class still
            // receives the undivided rotation.
            rotation = (byte)(rotation / 4);

            float x = 0f;
            float y = 0f;

            // In Render, the first stored angle feeds the Y-axis rotation and the second feeds the
            // Z-axis rotation. An index above 5 leaves both at zero, and GetForwardDirection then
            // returns zero, so both links point at the shaft's own cell.
            switch (rotation)
            {
                case 0:
                case 1:
                    x = 180;
                    y = 90f;
                    break;

                case 2:
                case 3:
                    x = 180;
                    y = 180;
                    break;

                case 4:
                case 5:
                    x = -90f;
                    break;
            }

            _cachedRotation = new(x, y);

            MechanicalEnergySystem.AddTransport(BlockPosition, this, [BlockPosition + GetForwardDirection(rotation), BlockPosition - GetForwardDirection(rotation)]);
        }

        public override void OnDestroyed()
        {
            MechanicalEnergySystem.RemoveTransport(BlockPosition);
        }

        /// <summary>
        /// This holds the last power level from MechanicalPowerTick and scales the spin rate in
        /// Render.
        /// </summary>
        public float RotationSpeed = 1f;

        public void Render(double timeDelta, double globalTime)
        {
            if (_shaftModel == null)
            {
                _shaftModel = GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/WoodenShaft.glb");
            }

            // The spin is globalTime × 180 × RotationSpeed, modulo 360, in degrees. At speed 1
            // that is half a turn per second, so at globalTime 3 the angle is 540 mod 360 = 180°.
            var transform = Matrix4.CreateTranslation(-.5f, -.5f, .5f) *
                            Matrix4.CreateRotationX(MathHelper.DegreesToRadians((float)(globalTime * 180 * RotationSpeed % 360))) *
                            Matrix4.CreateRotationY(MathHelper.DegreesToRadians(_cachedRotation.X)) *
                            Matrix4.CreateRotationZ(MathHelper.DegreesToRadians(_cachedRotation.Y)) *
                            Matrix4.CreateTranslation(BlockPosition.X + .5f, BlockPosition.Y + .5f, BlockPosition.Z + .5f);

            _shaftModel.QueueRenderables(transform);
        }

        /// <summary>
        /// Both power queries throw NotImplementedException, so callers must not ask a shaft for
        /// production or consumption.
        /// </summary>
        public int GetPowerConsumption() => throw new NotImplementedException("Shafts do not have power consumption!");

        public int GetPowerProduction() => throw new NotImplementedException("Shafts do not consume power!");

        public void MechanicalPowerTick(float powerLevel)
        {
            RotationSpeed = powerLevel;
        }

        /// <summary>
        /// This takes the divided axis index, 0 to 5, and gives the direction along which the shaft
        /// connects.
        /// </summary>
        private Vector3i GetForwardDirection(byte rotation)
        {
            return rotation switch
            {
                0 => Vector3i.UnitY,
                1 => -Vector3i.UnitY,
                2 => -Vector3i.UnitX,
                3 => Vector3i.UnitX,
                4 => -Vector3i.UnitZ,
                5 => Vector3i.UnitZ,
                _ => Vector3i.Zero
            };
        }
    }
}
