/*
 * Defines the vertex layouts uploaded into meshes: a full vertex with position, UV and normal, and
 * a position-only skybox vertex, each with its attribute description.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Engine.Shaders;

namespace VoxelGame.Engine.Rendering;

public struct Vertex
{
    public Vector3 Position;
    public Vector2 UV;
    /// <summary>
    /// The two-argument constructor leaves the normal at zero.
    /// </summary>
    public Vector3 Normal = Vector3.Zero;
    
    public Vertex(Vector3 pos, Vector2 tex)
    {
        Position = pos;
        UV = tex;
    }

    public Vertex(Vector3 pos, Vector2 tex, Vector3 norm)
    {
        Position = pos;
        UV = tex;
        Normal = norm;
    }
    
    /// <summary>
    /// A stride of 32 is eight 4-byte floats; offsets 0, 12 and 20 follow the field order Position,
    /// UV, Normal, so the fields must not be reordered.
    /// </summary>
    public static VertexAttributes Attributes { get; private set; } = new(new VertexAttribute("position", 3, VertexAttribPointerType.Float, false, 32, 0),
                                                                          new VertexAttribute("uv", 2, VertexAttribPointerType.Float, false, 32, 12),
                                                                          new VertexAttribute("normal", 3, VertexAttribPointerType.Float, false, 32, 20));
}

public struct SkyboxVertex
{
    public Vector3 Position;
    
    public SkyboxVertex(Vector3 position)
    {
        Position = position;
    }
    
    /// <summary>
    /// A stride of 12 is three floats of position only.
    /// </summary>
    public static VertexAttributes Attributes { get; private set; } = new(new VertexAttribute("position", 3, VertexAttribPointerType.Float, false, 12, 0));
}
