/*
 * Drives a placed wind mill. The constructor works out where the blade model sits and at what yaw,
 * then registers the block as a producer in MechanicalEnergySystem along with the cell behind it.
 * Render spins the shared blade model from global time each frame, and OnDestroyed unregisters the
 * producer.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Rendering;
using Model = VoxelGame.Engine.Rendering.Model;

namespace VoxelGame.BaseGame.Blocks.Mechanical;

public class WindMillBlockEntity : BlockEntity, IRenderingBlockEntity, IMechanicalSystem
{
    /// <summary>
    /// Shared by every wind mill and loaded on the first Render call.
    /// </summary>
    private static MeshModel _bladeModel;

    /// <summary>
    /// Overwritten with the power level on each MechanicalPowerTick.
    /// </summary>
    public float RotationSpeed = 1;

    private float _cachedRotation;
    private Vector3 _cachedPosition;

    public WindMillBlockEntity(Vector3i blockPosition, byte rotation)
        : base(blockPosition, rotation)
    {
        // The blade pivot sits at mid height on the face in the forward direction. Rotation 0
        // gives (0.5,0.5,1), the +Z face, and rotation 3 gives (1,0.5,0.5), the +X face. Values
        // outside 0 to 3 match no case and keep (0,0.5,0) with yaw 0.
        Vector3 pos = Vector3.Zero;
        pos.Y = 0.5f;
        float rot = 0;
        switch(rotation)
        {
            case 0:
                pos.X = 0.5f;
                pos.Z = 1;
                rot = -90;
                break;
            case 1:
                pos.Z = 0.5f;
                rot = 180;
                break;
            case 2:
                pos.X = 0.5f;
                rot = 90;
                break;
            case 3:
                pos.X = 1;
                pos.Z = 0.5f;
                rot = 0;
                break;
        }
        _cachedRotation = rot;
        _cachedPosition = blockPosition + pos;

        // The producer's second position is the cell opposite the forward direction; at (10,64,3)
        // with rotation 0 that is (10,64,2).
        MechanicalEnergySystem.AddProducer(BlockPosition, this, BlockPosition - GetForwardDirection(rotation));
    }

    public override void OnDestroyed()
    {
        MechanicalEnergySystem.RemoveProducer(BlockPosition);
    }

    #region IRenderingBlockEntity
    /// <summary>
    /// The spin angle is (globalTime % 360) * 60 degrees about X, so a global time of 2.5 gives 150
    /// degrees. The model is then turned to the cached yaw and moved to the cached pivot.
    /// </summary>
    public void Render(double timeDelta, double globalTime)
    {
        _bladeModel ??= Model.GLTFLoader.GetOrLoadModel("./BaseGame/Blocks/Models/WindMill.glb");

        // globalTime % 360 --> we want to prevent any precision problems over time, which should be insignificant anyway because our rot speed is low
        Matrix4 rotation = Matrix4.CreateRotationX(MathHelper.DegreesToRadians(((float)(globalTime % 360d)) * 60)) *
            Matrix4.CreateRotationY(MathHelper.DegreesToRadians(_cachedRotation)) *
            Matrix4.CreateTranslation(_cachedPosition.X, _cachedPosition.Y, _cachedPosition.Z);

        _bladeModel.QueueRenderables(rotation, null);
    }
    #endregion

    #region IPowerConsumer/Producer
    public int GetPowerConsumption()
    {
        throw new NotImplementedException("Wind mills do not have power consumption!");
    }

    public int GetPowerProduction()
    {
        // Production is a fixed 10, and asking for consumption throws.
        return 10;
    }
    #endregion

    #region IMechanicalSystem
    public void MechanicalPowerTick(float powerLevel)
    {
        RotationSpeed = powerLevel;
    }
    #endregion

    /// <summary>
    /// Maps each rotation to the unit vector the blades face, matching the face chosen in the
    /// constructor. Any other value gives zero, which makes the producer's second position the
    /// block itself.
    /// </summary>
    private Vector3i GetForwardDirection(byte rotation)
    {
        return rotation switch
        {
            0 => Vector3i.UnitZ,
            1 => -Vector3i.UnitX,
            2 => -Vector3i.UnitZ,
            3 => Vector3i.UnitX,
            _ => Vector3i.Zero,
        };
    }
}
