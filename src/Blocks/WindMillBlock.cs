/*
 * Draws a wind mill's spinning blades and registers the block as a mechanical energy producer. The
 * constructor loads the blade model, shader and texture once, and marks the block for additional
 * rendering so that AdditionalRender can draw the blades for each placed block. Rendering and
 * placement both read the block's stored rotation from its chunk. Rendering uses it to orient the
 * blades. Placement uses it to link the producer to a neighbouring position, and removal
 * unregisters the producer.
 */
using OpenTK.Mathematics;
using OpenTK.Graphics.OpenGL4;

using VoxelGame.Chunks;
using VoxelGame.Entities;
using static VoxelGame.Rendering.RenderEngine;
using VoxelGame.Rendering;
using VoxelGame.Shaders;
using static VoxelGame.Rendering.OpenGLGen;

namespace VoxelGame.Blocks
{
    public class WindMillBlock : BaseBlock, IMechanicalSystem
    {
        Shader _shader;
        MeshInfo _bladesMesh;
        public WindMillBlock(string[] textures) : base("Wind Mill", BlockIDs.WindMill, BlockRenderType.Solid, textures, PhysicsInteraction.InteractableCollidable)
        {
            (Vertex[] vertices, uint[] indices) = OBJLoader.LoadObjModel("WindMill.obj");

            _shader = new Shader("basic.vertex", "basic.frag");

            int tex = OpenGLGen.LoadTexture("./Textures/Blocks/WindMillBlades.png", OpenGLGen.TextureFiltering.Point, true);

            _shader.AddTexture("albedo", tex, TextureTarget.Texture2D);

            _shader.SetCulling(false, CullFaceMode.Back);

            _bladesMesh = OpenGLGen.UploadMesh(vertices, RenderEngine.BasicShaderAttributes, indices, _shader, BufferUsageHint.StaticDraw);

            this.RequestsAdditionalRendering = true;
        }

        public override void AdditionalRender(Vector3i currentPosition, Chunk chunk, float timeDelta, float timeSinceChunkLoad, Matrix4 viewProjectionMatrix)
        {
            byte rotation = 0;
            Vector3 offset = Vector3.Zero;

            // If no rotation is stored, TryGetValue leaves rotation at 0, so the block renders as
            // rotation 0.
            chunk.BlockRotations.TryGetValue((ushort)Chunk.WorldToIndex(currentPosition), out rotation);
            offset.Y += 0.5f;
            float angle = 0;

            // Each rotation pairs a yaw angle with a pivot offset inside the block cell. Any other
            // value keeps the offset (0, 0.5, 0) and an angle of 0.
            if (rotation == 0)
            {
                offset.X = 0.5f;
                offset.Z = 1;
                angle = -90;
            }
            else if (rotation == 1)
            {
                offset.Z = 0.5f;
                angle = 180;
            }
            else if (rotation == 2)
            {
                offset.X = 0.5f;
                angle = 90;
            }
            else if (rotation == 3)
            {
                offset.X = 1;
                offset.Z = 0.5f;
                angle = 0;
            }

            _shader.Use();
            _shader.SetViewMatrix(viewProjectionMatrix);

            GL.BindVertexArray(_bladesMesh.VAO);

            // The blades spin about X at 60 degrees per unit of timeSinceChunkLoad, are then
            // yawed, and are then moved to the pivot. For example, rotation 3 at (4,10,2) puts the
            // pivot at (5,10.5,2.5).
            Matrix4 translation = Matrix4.CreateRotationX(MathHelper.DegreesToRadians(timeSinceChunkLoad * 60)) * Matrix4.CreateRotationY(MathHelper.DegreesToRadians(angle)) * Matrix4.CreateTranslation(currentPosition.X + offset.X, currentPosition.Y + offset.Y, currentPosition.Z + offset.Z);
            _shader.SetTransform(translation);

            GL.DrawElements(PrimitiveType.Triangles, _bladesMesh.Indicies, DrawElementsType.UnsignedInt, 0);

            GL.BindVertexArray(0);
        }

        /// <summary>
        /// Callers must not ask a wind mill for its consumption, because this throws.
        /// </summary>
        public int GetPowerConsumption() => throw new System.NotImplementedException("Wind mills do not have power consumption!");
        public int GetPowerProduction() => 10;

        public override void OnSelfBlockEvent(BlockEvent eventType, Vector3i currentBlockPosition, World world)
        {
            if (eventType == BlockEvent.BlockPlaced)
            {
                // Integer division by 32 turns the block position into chunk coordinates, so
                // (70,5,40) becomes (2,0,1).
                Chunk chunk = world.GetChunk(currentBlockPosition / 32);

                byte rotation = 0;
                chunk.BlockRotations.TryGetValue((ushort)Chunk.WorldToIndex(currentBlockPosition), out rotation);

                // The producer links to the cell one step against its forward direction. With
                // rotation 0 (forward +Z), (4,10,2) links to (4,10,1).
                MechanicalEnergySystem.AddProducer(currentBlockPosition, this, currentBlockPosition - GetForwardDirection(rotation));
            }
            else if (eventType == BlockEvent.BlockRemoved)
            {
                MechanicalEnergySystem.RemoveProducer(currentBlockPosition);
            }
        }
        /// <summary>
        /// Unknown rotations return zero, which links the producer to its own position.
        /// </summary>
        private Vector3i GetForwardDirection(byte rotation) => rotation switch
        {
            0 => Vector3i.UnitZ,
            1 => -Vector3i.UnitX,
            2 => -Vector3i.UnitZ,
            3 => Vector3i.UnitX,
            _ => Vector3i.Zero
        };
        /// <summary>
        /// A wind mill only produces power, so it ignores power ticks.
        /// </summary>
        public void MechanicalPowerTick(Vector3i position, float powerLevel) { }
    }
}
