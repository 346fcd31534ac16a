/*
 * Vertex format for custom-mesh geometry: a position, a UV whose third component holds a texture
 * value, and a packed data word.
 */
using OpenTK.Mathematics;
using VoxelGame.Engine.Blocks;

namespace VoxelGame.Engine.Chunks;

public struct ChunkCustomVertex
{
    public Vector3 Position;
    public Vector3 UV;
    public uint Data;

    public ChunkCustomVertex(Vector3 pos, Vector2 uv, byte faceDirection, CustomOrCrossBlockAnimation animation)
    {
        Position = pos;
        UV = new Vector3(uv.X, uv.Y, 0);

        // The face direction sits in the low 5 bits and the animation from bit 5 upward.
        Data = ((uint)faceDirection) | (((uint)animation) << 5); // some data is grouped in 'data'
    }

    public ChunkCustomVertex(Vector3 pos, Vector3 uvTex, uint data)
    {
        Position = pos;
        UV = uvTex;
        Data = data;
    }

    public readonly ChunkCustomVertex GetOffsetCopy(Vector3 offset, uint texture)
    {
        // Copies the vertex shifted by offset, keeping its data and replacing only the texture
        // component.
        return new ChunkCustomVertex(this.Position + offset, new Vector3(this.UV.X, this.UV.Y, texture), this.Data);
    }
}
