/*
 * Builds the GPU meshes of queued chunks, a few per call. Each dirty chunk is scanned block by
 * block against its +X, +Z and +Y neighbours, read from the adjacent chunk at a border. Simple
 * models become culled quads packed one uint per vertex, and complex model geometry is copied into
 * a separate vertex list. All per-block and output data sits in instance fields that are reused
 * for every chunk, so calls must not overlap. After the scan both meshes are updated or uploaded
 * and handed to the chunk, or deleted when they have no indices, and the scratch lists are
 * cleared.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Shaders;

namespace VoxelGame.Engine.Chunks.Generation
{
    /// <summary>
    /// Generates the meshes of chunks.
    /// Blocks with simple models are packed into a primary mesh of compact vertices,
    /// blocks with complex models are written into a separate custom mesh.
    /// </summary>
    public class MeshGenerator
    {
        readonly Shader _coreBlockShader;
        readonly Shader _customBlockShader;
        /// <summary>
        /// Vertex layouts built once in the constructor and passed to every new upload: one packed
        /// uint for the primary mesh, and position, uv and data for the custom mesh.
        /// </summary>
        readonly VertexAttributes _coreBlockVertexAttributes;
        readonly VertexAttributes _customBlockVertexAttributes;

        /// <summary>
        /// Neighbour blocks used along a border whose adjacent chunk is absent. Their render type
        /// decides whether faces on the world's outer edge are culled.
        /// </summary>
        Block missingLateralFake = null!, missingVerticalFake = null!;

        /// <summary>
        /// Per-block state for the block being scanned, overwritten on each loop pass. Only the
        /// first entry of AvailableModels is ever used.
        /// </summary>
        Block currentBlock = null!;
        BlockModel? currentModel;
        ModelVariant? currentModelVariant;

        /// <summary>
        /// Chunks are processed first in, first out. A chunk queued twice is meshed once, because
        /// the second dequeue finds it no longer dirty unless it was dirtied again.
        /// </summary>
        readonly Queue<Chunk> _chunksToUpdate = new();

        /// <summary>
        /// Scratch buffers filled during one CreateMesh call and cleared at its end. Primary
        /// vertices are the packed uints built in CreateMesh.
        /// </summary>
        readonly List<uint> primaryIndicies = [];
        readonly List<uint> primaryVertices = [];
        readonly List<uint> customIndicies = [];
        readonly List<ChunkCustomVertex> customVertices = [];
        /// <summary>
        /// Block index within the chunk paired with its block. A ushort holds every index of a
        /// 32×32×32 chunk, because 32768 is below 65536.
        /// </summary>
        readonly List<(ushort position, Block blockRef)> blocksNeedingCustomRender = [];

        /// <summary>
        /// Neighbours of the current block in the order east (+X), north (+Z), above (+Y). This
        /// matches face / 2 for faces 0–1, 2–3 and 4–5.
        /// </summary>
        readonly Block[] neighborData = new Block[3];

        /// <summary>
        /// Initializes a new <see cref="MeshGenerator"/> with the specified shaders.
        /// </summary>
        /// <param name="coreBlockShader">The shader used for rendering core blocks.</param>
        /// <param name="customBlockShader">The shader used for rendering custom blocks.</param>
        internal unsafe MeshGenerator(Shader coreBlockShader, Shader customBlockShader)
        {
            // The stride is sizeof(uint), because each primary vertex is a single packed uint
            // decoded by the shader.
            _coreBlockVertexAttributes = new VertexAttributes(
                new VertexAttribute("data", 1, VertexAttribPointerType.UnsignedInt, false, sizeof(uint), 0)
            );

            // Offsets: position at 0, uv at sizeof(Vector3) (12 bytes), data at 24 bytes. The
            // stride is the whole struct, so the field order of ChunkCustomVertex must match these
            // offsets; the method is unsafe only for sizeof on that struct.
            _customBlockVertexAttributes = new VertexAttributes(
                new VertexAttribute("position", 3, VertexAttribPointerType.Float, false, sizeof(ChunkCustomVertex), 0),
                new VertexAttribute("uv", 3, VertexAttribPointerType.Float, false, sizeof(ChunkCustomVertex), sizeof(Vector3)),
                new VertexAttribute("data", 1, VertexAttribPointerType.UnsignedInt, false, sizeof(ChunkCustomVertex), sizeof(Vector3) * 2)
            );

            _coreBlockShader = coreBlockShader;
            _customBlockShader = customBlockShader;

            missingLateralFake = BlockManager.GetDefaultBlock();
            missingVerticalFake = BlockManager.GetDefaultBlock();
        }

        /// <summary>
        /// Processes up to four queued chunks, generating meshes if they are marked as dirty.
        /// </summary>
        public void GenerateProgressive()
        {
            // This caps the meshing work per call, spreading a large queue over several frames.
            const int targetedChunksPerFrame = 4;

            for (int i = 0; i < targetedChunksPerFrame; i++)
            {
                // An empty queue ends the call early, so fewer than four chunks may be handled.
                if (!_chunksToUpdate.TryDequeue(out var result))
                {
                    return;
                }

                // A clean chunk still uses up one of the four slots and is dropped from the queue.
                if (result.IsDirty)
                {
                    // Only the +1 neighbour on each axis is fetched. Faces toward −X, −Z and −Y
                    // are produced when those neighbours are meshed, so a block at X = 0 has its
                    // west face in the mesh of the chunk to the west. Neighbours outside
                    // World.Instance.Size are left null.
                    Chunk? eastChunk;
                    if (result.Position.X < World.Instance.Size.X - 1)
                        eastChunk = World.Instance.GetChunk(new Vector3i(result.Position.X + 1, result.Position.Y, result.Position.Z));
                    else
                        eastChunk = null;

                    Chunk? northChunk;
                    if (result.Position.Z < World.Instance.Size.Z - 1)
                        northChunk = World.Instance.GetChunk(new Vector3i(result.Position.X, result.Position.Y, result.Position.Z + 1));
                    else
                        northChunk = null;

                    Chunk? aboveChunk;
                    if (result.Position.Y < World.Instance.Size.Y - 1)
                        aboveChunk = World.Instance.GetChunk(new Vector3i(result.Position.X, result.Position.Y + 1, result.Position.Z));
                    else
                        aboveChunk = null;

                    CreateMesh(result, eastChunk, northChunk, aboveChunk);
                    // The flag is cleared only after CreateMesh returns, so an exception leaves
                    // the chunk dirty, though it has already been dequeued.
                    result.IsDirty = false;
                }
            }
        }

        /// <summary>
        /// Queues a chunk to be processed by the mesh generator.
        /// </summary>
        /// <param name="chunk">The chunk to be queued for mesh generation.</param>
        public void QueueChunk(Chunk chunk)
        {
            _chunksToUpdate.Enqueue(chunk);
        }

        /// <summary>
        /// Unsigned corner offsets, added straight into the packed vertex position without
        /// conversion.
        /// </summary>
        readonly struct Vector3Uint(uint x, uint y, uint z)
        {
            public readonly uint X = x;
            public readonly uint Y = y;
            public readonly uint Z = z;
        }

        /// <summary>
        /// Four corners per face, indexed face * 4 + corner, each 0 or 1 per axis. Every face lies
        /// on the block's +X (faces 0–1), +Z (2–3) or +Y (4–5) plane. Each odd face lists the
        /// corners of the preceding even face in reverse order, so it is the same quad with flipped
        /// winding, facing back toward this block from the neighbour.
        /// </summary>
        static readonly Vector3Uint[] CubeFace_Data =
        [
            // FRONT EAST
            new(1, 0, 1),
            new(1, 1, 1),
            new(1, 1, 0),
            new(1, 0, 0),
            // BACK WEST
            new(1, 0, 0),
            new(1, 1, 0),
            new(1, 1, 1),
            new(1, 0, 1),
            // LEFT NORTH
            new(0, 0, 1),
            new(0, 1, 1),
            new(1, 1, 1),
            new(1, 0, 1),
            // RIGHT SOUTH
            new(1, 0, 1),
            new(1, 1, 1),
            new(0, 1, 1),
            new(0, 0, 1),
            // TOP
            new(0, 1, 1),
            new(0, 1, 0),
            new(1, 1, 0),
            new(1, 1, 1),
            // BOTTOM
            new(1, 1, 1),
            new(1, 1, 0),
            new(0, 1, 0),
            new(0, 1, 1),
        ];

        /// <summary>
        /// One row of six faces per rotation.
        /// </summary>
        static readonly byte[] FACE_ROTATION_TEXTURE_REMAP =
        [
            2, 3, 0, 1, 4, 5,
            1, 0, 3, 2, 4, 5,
            3, 2, 1, 0, 4, 5,
            0, 1, 2, 3, 4, 5,
            0, 1, 2, 3, 5, 4,
            2, 3, 0, 1, 5, 4,
            1, 0, 3, 2, 5, 4,
            3, 2, 1, 0, 5, 4,
            5, 4, 2, 3, 1, 0,
            5, 4, 1, 0, 3, 2,
            5, 4, 3, 2, 0, 1,
            5, 4, 0, 1, 2, 3,
            4, 5, 2, 3, 1, 0,
            4, 5, 1, 0, 3, 2,
            4, 5, 3, 2, 0, 1,
            4, 5, 0, 1, 2, 3,
            0, 1, 5, 4, 2, 3,
            2, 3, 5, 4, 1, 0,
            1, 0, 5, 4, 3, 2,
            2, 3, 5, 4, 1, 0,
            0, 1, 4, 5, 2, 3,
            2, 3, 4, 5, 1, 0,
            1, 0, 4, 5, 3, 2,
            2, 3, 4, 5, 1, 0,
        ];

        /// <summary>
        /// One row of six faces with four corners each per rotation.
        /// </summary>
        static readonly uint[] CORNER_ROTATION_REMAP =
        [
            0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3,
            0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3,
            0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3,
            0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3,

            2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 0, 1, 2, 3, 0, 1, 2, 3,
            2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 0, 1, 2, 3, 0, 1, 2, 3,
            2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 0, 1, 2, 3, 0, 1, 2, 3,
            2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 0, 1, 2, 3, 0, 1, 2, 3,

            0, 1, 2, 3, 0, 1, 2, 3, 1, 2, 3, 0, 3, 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 2,
            0, 1, 2, 3, 0, 1, 2, 3, 1, 2, 3, 0, 3, 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 2,
            0, 1, 2, 3, 0, 1, 2, 3, 1, 2, 3, 0, 3, 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 2,
            0, 1, 2, 3, 0, 1, 2, 3, 1, 2, 3, 0, 3, 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 2,

            0, 1, 2, 3, 0, 1, 2, 3, 3, 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 2, 1, 2, 3, 0,
            0, 1, 2, 3, 0, 1, 2, 3, 3, 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 2, 1, 2, 3, 0,
            0, 1, 2, 3, 0, 1, 2, 3, 3, 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 2, 1, 2, 3, 0,
            0, 1, 2, 3, 0, 1, 2, 3, 3, 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 2, 1, 2, 3, 0,

            3, 0, 1, 2, 1, 2, 3, 0, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3,
            3, 0, 1, 2, 1, 2, 3, 0, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3,
            3, 0, 1, 2, 1, 2, 3, 0, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3,
            3, 0, 1, 2, 1, 2, 3, 0, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3,

            1, 2, 3, 0, 3, 0, 1, 2, 0, 1, 2, 3, 0, 1, 2, 3, 2, 3, 0, 1, 2, 3, 0, 1,
            1, 2, 3, 0, 3, 0, 1, 2, 0, 1, 2, 3, 0, 1, 2, 3, 2, 3, 0, 1, 2, 3, 0, 1,
            1, 2, 3, 0, 3, 0, 1, 2, 0, 1, 2, 3, 0, 1, 2, 3, 2, 3, 0, 1, 2, 3, 0, 1,
            1, 2, 3, 0, 3, 0, 1, 2, 0, 1, 2, 3, 0, 1, 2, 3, 2, 3, 0, 1, 2, 3, 0, 1,
        ];

        /// <summary>
        /// Generates the meshes of a chunk.
        /// The neighbouring chunks are used to cull faces along the chunk's borders.
        /// </summary>
        /// <param name="chunk"></param>
        void CreateMesh(Chunk chunk, Chunk? eastChunk, Chunk? northChunk, Chunk? aboveChunk)
        {
            // The index decodes as X = bits 0–4, Z = bits 5–9, Y = bits 10 and up, giving a
            // 32-block edge. For example, i = 1091 gives X = 3, Z = 2, Y = 1.
            for (int i = 0; i < Chunk.CHUNK_SIZE_3; i++)
            {
                Vector3Uint blockPosition = new(
                    (uint)(i & 31),
                    (uint)(i >> 10),
                    (uint)(i >> 5 & 31));

                currentBlock = chunk.Data[i];
                currentModel = currentBlock.MeshingModel;
                currentModelVariant = currentModel?.AvailableModels[0];

                // Across a border the wrapped index is the same row in the neighbour at coordinate
                // 0. For example, at X = 31, i − 31 has X = 0; at Z = 31, i − 992 removes 31 × 32;
                // at Y = 31, i − 31744 removes 31 × 1024.
                neighborData[0] = blockPosition.X < 31 ? chunk.Data[i + 1] : eastChunk != null ? eastChunk.Data[i - 31] : missingLateralFake;
                neighborData[1] = blockPosition.Z < 31 ? chunk.Data[i + 32] : northChunk != null ? northChunk.Data[i - 992] : missingLateralFake;
                neighborData[2] = blockPosition.Y < 31 ? chunk.Data[i + 1024] : aboveChunk != null ? aboveChunk.Data[i - 31744] : missingVerticalFake;

                bool eastMissing = blockPosition.X == 31 && eastChunk == null;
                bool northMissing = blockPosition.Z == 31 && northChunk == null;

                // This is recorded for every block that asks for it, whether or not any geometry
                // is built for it.
                if (currentBlock.RequestsAdditionalCustomRender)
                {
                    blocksNeedingCustomRender.Add(((ushort)i, currentBlock));
                }

                if (currentModel?.ShouldModelBeMeshed ?? false)
                {
                    if (currentModel?.IsComplexData ?? false)
                    {
                        if (currentModelVariant != null) // Geometry
                        {
                            // The model's triangle indices are local to its own vertex array.
                            // Adding the custom vertex count before those vertices are appended
                            // shifts them to where they will land: with 40 vertices already
                            // present, local index 2 becomes 42.
                            uint offset = (uint)customVertices.Count;
                            for (int j = 0; j < currentModelVariant.Triangles.Length; j++)
                                customIndicies.Add(offset + currentModelVariant.Triangles[j]);

                            // Each vertex is moved by the block position plus the variant offset.
                            // Its texture is looked up through TextureIndexes, so BlockTextureIds
                            // must cover every index that array uses.
                            for (int j = 0; j < currentModelVariant.Vertices.Length; j++)
                                customVertices.Add(currentModelVariant.Vertices[j].GetOffsetCopy(
                                    new Vector3(blockPosition.X, blockPosition.Y, blockPosition.Z) + currentModelVariant.Offset,
                                    currentModel.BlockTextureIds[currentModelVariant.TextureIndexes[j]]
                                    ));
                        }
                    }
                }

                // Even faces belong to the current block. Odd faces are the facing side of its
                // neighbour, so they are culled by testing the neighbour against the current
                // block.
                for (uint face = 0; face < 6; face++)
                {
                    if (face % 2 == 0 ?
                        DetermineIsBlocking(currentBlock, neighborData[face / 2]) :
                        (face == 1 && eastMissing, face == 3 && northMissing) switch
                        {
                            (true, _) => true,
                            (_, true) => true,
                            _ => DetermineIsBlocking(neighborData[face / 2], currentBlock)
                        }
                        )
                        continue;

                    // Texture, rotation and model checks for an odd face come from the neighbour
                    // that owns it.
                    Block dataSource = face % 2 == 0 ? currentBlock : neighborData[face / 2];

                    BlockModel? dataSourceModel = dataSource.MeshingModel;
                    ModelVariant? dataSourceSelectedVariant = dataSourceModel?.AvailableModels[0];

                    // A complex model never adds faces to the primary mesh, even if it passed the
                    // culling test.
                    if (dataSourceModel == null || dataSourceSelectedVariant == null || !dataSourceModel.ShouldModelBeMeshed || dataSourceModel.IsComplexData)
                        continue;

                    // Two triangles per quad over the four corners appended below: (0,3,2) and
                    // (2,1,0) relative to the current vertex count.
                    uint cachedPrimaryVerticesCount = (uint)primaryVertices.Count;
                    primaryIndicies.Add(cachedPrimaryVerticesCount);
                    primaryIndicies.Add(cachedPrimaryVerticesCount + 3);
                    primaryIndicies.Add(cachedPrimaryVerticesCount + 2);
                    primaryIndicies.Add(cachedPrimaryVerticesCount + 2);
                    primaryIndicies.Add(cachedPrimaryVerticesCount + 1);
                    primaryIndicies.Add(cachedPrimaryVerticesCount);

                    // Rotation defaults to 0. It is read from the BlockRotations of the chunk that
                    // holds the owning block, and a missing key also yields 0. Both remap tables
                    // have 24 rows, so a stored rotation above 23 would index past their end.
                    byte rotation = 0;
                    if (dataSource.Rotatability != RotationAvailability.None)
                    {
                        if (face % 2 == 0)
                        {
                            chunk.BlockRotations.TryGetValue((ushort)i, out rotation);
                        }
                        else
                        {
                            // The wrapped border indices match the ones used for neighborData. A
                            // null neighbour chunk leaves rotation at 0.
                            switch (face / 2)
                            {
                                case 0:
                                    if (blockPosition.X < 31)
                                    {
                                        chunk.BlockRotations.TryGetValue((ushort)(i + 1), out rotation);
                                    }
                                    else
                                    {
                                        eastChunk?.BlockRotations.TryGetValue((ushort)(i - 31), out rotation);
                                    }
                                    break;

                                case 1:
                                    if (blockPosition.Z < 31)
                                    {
                                        chunk.BlockRotations.TryGetValue((ushort)(i + 32), out rotation);
                                    }
                                    else
                                    {
                                        northChunk?.BlockRotations.TryGetValue((ushort)(i - 992), out rotation);
                                    }
                                    break;

                                case 2:
                                    if (blockPosition.Y < 31)
                                    {
                                        chunk.BlockRotations.TryGetValue((ushort)(i + 1024), out rotation);
                                    }
                                    else
                                    {
                                        aboveChunk?.BlockRotations.TryGetValue((ushort)(i - 31744), out rotation);
                                    }
                                    break;
                            }
                        }
                    }

                    for (uint j = 0; j < 4; j++)
                    {
                        // Because + and << bind tighter than |, the fields are: X bits 0–5, Y bits
                        // 6–11, Z bits 12–17 (each 0–32, so six bits), face bits 18–20, remapped
                        // corner bits 21–22, and texture id from bit 23. For example, the top face
                        // (4), corner 0, of block (3,2,5) at rotation 0 gives position (3,3,6) and
                        // the value 3 | 192 | 24576 | 1048576 = 1073347, plus the texture bits.
                        primaryVertices.Add(
                            (uint)(
                            blockPosition.X + CubeFace_Data[(face * 4) + j].X |
                            blockPosition.Y + CubeFace_Data[(face * 4) + j].Y << 6 |
                            blockPosition.Z + CubeFace_Data[(face * 4) + j].Z << 12 |
                            face << 18 |
                            CORNER_ROTATION_REMAP[j + (face * 4) + (rotation * 24)] << 21 |
                            dataSourceModel.BlockTextureIds[FACE_ROTATION_TEXTURE_REMAP[face + (rotation * 6)]] << 23
                            ));
                    }
                }
            }

            // An existing mesh is refilled in place. Otherwise a new one is uploaded with the core
            // layout and shader. The collection expressions copy the lists into arrays before they
            // are cleared.
            Mesh? primaryMesh = chunk.PrimaryMesh;
            if (primaryMesh != null)
            {
                primaryMesh = OpenGLGen.UpdateMesh(primaryMesh, [.. primaryVertices], [.. primaryIndicies], BufferUsageHint.StaticDraw);
            }
            else
            {
                primaryMesh = OpenGLGen.UploadMesh([.. primaryVertices], _coreBlockVertexAttributes, [.. primaryIndicies], _coreBlockShader, BufferUsageHint.StaticDraw);
            }
            // A mesh with no indices is deleted and the chunk holds null, so empty chunks keep no
            // GPU mesh.
            if (primaryMesh!.Indicies == 0)
            {
                OpenGLGen.DeleteMesh(primaryMesh);
                chunk.UpdatePrimaryMesh(null);
            }
            else
            {
                chunk.UpdatePrimaryMesh(primaryMesh);
            }

            // The same update-or-upload and delete-when-empty steps as for the primary mesh, using
            // the custom layout and shader.
            Mesh? customMesh = chunk.CustomMesh;
            if (customMesh != null)
            {
                customMesh = OpenGLGen.UpdateMesh(customMesh, [.. customVertices], [.. customIndicies], BufferUsageHint.StaticDraw);
            }
            else
            {
                customMesh = OpenGLGen.UploadMesh([.. customVertices], _customBlockVertexAttributes, [.. customIndicies], _customBlockShader, BufferUsageHint.StaticDraw);
            }
            if (customMesh!.Indicies == 0)
            {
                OpenGLGen.DeleteMesh(customMesh);
                chunk.UpdateCustomMesh(null);
            }
            else
            {
                chunk.UpdateCustomMesh(customMesh);
            }

            // The array is a copy, so the chunk keeps its entries after the list is cleared below.
            chunk.UpdateCustomRenderBlocks(blocksNeedingCustomRender.ToArray());

            // Clearing is required because these lists are reused by the next chunk; without it,
            // that chunk's meshes would include this chunk's geometry.
            primaryVertices.Clear();
            primaryIndicies.Clear();
            customVertices.Clear();
            customIndicies.Clear();
            blocksNeedingCustomRender.Clear();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool DetermineIsBlocking(Block currentBlock, Block adjacentBlock)
        {
            // A block without a meshing model has nothing to draw, so its face is treated as
            // hidden.
            if (currentBlock.MeshingModel == null)
                return true;

            // Whether the adjacent block hides the face depends only on the adjacent block's first
            // model variant. TransparentSelfBlocking hides a face only against a block that
            // compares equal to the current one. Any render type not listed throws.
            return adjacentBlock.MeshingModel?.AvailableModels[0].RenderType switch
            {
                null => false, // If it's AIR, it has no model and is not blocking.
                BlockRenderType.NoneBlocking => false,
                BlockRenderType.Solid => true,
                BlockRenderType.Transparent => false,
                BlockRenderType.TransparentSelfBlocking => currentBlock == adjacentBlock,
                _ => throw new NotImplementedException("Block render type of '" + adjacentBlock.MeshingModel?.AvailableModels[0].RenderType + "' not implemented!")
            };
        }
    }
}
