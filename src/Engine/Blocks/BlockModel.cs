/*
 * Describes how a block is drawn: a set of face textures turned into layers of the block texture
 * array, plus one or more model variants that hold vertices, per-vertex texture indexes and
 * triangles. The base constructors register each texture through
 * BlockManager.GetTextureArrayEntry, so models must be built before BlockManager.Initialize loads
 * the arrays. The crop, cross and custom subclasses replace the variants with explicit geometry.
 * They compress each vertex normal to a byte by snapping it to the nearest of 26 directions and
 * tag each vertex with an animation mode.
 */
using OpenTK.Mathematics;
using System;
using System.Collections.Generic;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Rendering.Model;
using VoxelGame.Engine.Shaders;

namespace VoxelGame.Engine.Blocks;

public class BlockModel
{
    /// <summary>
    /// No constructor here sets it; null! only silences the nullable warning.
    /// </summary>
    public Shader Shader = null!;

    /// <summary>
    /// Lets subclasses build a model without registering any textures.
    /// </summary>
    protected BlockModel() { }

    public BlockModel(string[] textures, bool threeTextureMode = false, BlockRenderType renderType = BlockRenderType.Solid)
    {
        var tex = textures;
        // Expands three names into six faces: entries 0 to 3 get textures[0], entry 4 gets
        // textures[1] and entry 5 gets textures[2], so ["side","top","bottom"] becomes side four
        // times, then top, then bottom. The input needs at least three entries.
        if (threeTextureMode)
        {
            tex = [textures[0], textures[0], textures[0], textures[0], textures[1], textures[2]];
        }
        OriginalTextures = tex;
        BlockTextureIds = new uint[tex.Length];
        // Every face name is registered, and repeated names share one layer ID.
        for (var i = 0; i < tex.Length; i++)
        {
            BlockTextureIds[i] = BlockManager.GetTextureArrayEntry(tex[i]);
        }

        // One variant with no geometry of its own, carrying only the render type.
        AvailableModels = [new() { RenderType = renderType }];
    }

    public BlockModel(string allFaceTexture, BlockRenderType renderType = BlockRenderType.Solid)
    {
        // Registers the texture once and reuses its layer ID for all six faces.
        var texture = BlockManager.GetTextureArrayEntry(allFaceTexture);
        BlockTextureIds = [texture, texture, texture, texture, texture, texture];
        OriginalTextures = [allFaceTexture, allFaceTexture, allFaceTexture, allFaceTexture, allFaceTexture, allFaceTexture];
        AvailableModels = [new() { RenderType = renderType }];
    }

    /// <summary>
    /// True in the subclasses whose variants carry explicit geometry.
    /// </summary>
    public virtual bool IsComplexData => false;

    public bool ShouldModelBeMeshed = true;

    public uint[] BlockTextureIds = [];
    public string[] OriginalTextures = [];
    public ModelVariant[] AvailableModels = [];

    /// <summary>
    /// Picks the table entry closest to the normal by Euclidean distance; for example (0, 0, 1)
    /// matches entry 9 at distance 0. If no distance compares less than infinity, as with a NaN
    /// normal, the last index, 25, is returned. Inputs are expected to be unit length, like the
    /// table entries.
    /// </summary>
    protected static byte ConvertNormalToIndex(Vector3 normal)
    {
        byte minIndex = (byte)(_convertNormalsValues.Length - 1);
        var minDist = float.PositiveInfinity;
        for (var i = 0; i < _convertNormalsValues.Length; i++)
        {
            var value = _convertNormalsValues[i];
            var dist = (normal - value).Length;
            if (dist < minDist)
            {
                minIndex = (byte)i;
                minDist = dist;
                // Neighbouring table entries lie far more than 0.05 apart, so an entry this close
                // must be the nearest and the remaining entries need not be checked.
                if (dist < 0.05f)
                {
                    break;
                }
            }
        }
        return minIndex;
    }

    #region Statics
    /// <summary>
    ///     The values to convert a normal into a static value.
    /// </summary>
    private static readonly Vector3[] _convertNormalsValues =
        [
        //                                 X   Y Z
            new Vector3( 0, -1,  0).Normalized(), // 0
            new Vector3( 0, -1,  1).Normalized(), // 1
            new Vector3( 1, -1,  1).Normalized(),
            new Vector3( 1, -1,  0).Normalized(),
            new Vector3( 1, -1, -1).Normalized(),
            new Vector3( 0, -1, -1).Normalized(),
            new Vector3(-1, -1, -1).Normalized(),
            new Vector3(-1, -1,  0).Normalized(), // 7
            new Vector3(-1, -1,  1).Normalized(),
            new Vector3( 0,  0,  1).Normalized(), // 9
            new Vector3( 1,  0,  1).Normalized(),
            new Vector3( 1,  0,  0).Normalized(),
            new Vector3( 1,  0, -1).Normalized(),
            new Vector3( 0,  0, -1).Normalized(),
            new Vector3(-1,  0, -1).Normalized(),
            new Vector3(-1,  0,  0).Normalized(), // 15
            new Vector3(-1,  0,  1).Normalized(),
            new Vector3( 0,  1,  1).Normalized(), // 17
            new Vector3( 1,  1,  1).Normalized(),
            new Vector3( 1,  1,  0).Normalized(),
            new Vector3( 1,  1, -1).Normalized(),
            new Vector3( 0,  1, -1).Normalized(),
            new Vector3(-1,  1, -1).Normalized(),
            new Vector3(-1,  1,  0).Normalized(),
            new Vector3(-1,  1,  1).Normalized(),
            new Vector3( 0,  1,  0).Normalized(), // 25
                                 // X   Y Z
        ];
    #endregion
}

/// <summary>
/// One drawable form of a block: Triangles holds three indexes into Vertices per triangle,
/// TextureIndexes has one entry per vertex, and Offset is stored with the geometry.
/// </summary>
public class ModelVariant
{
    public BlockRenderType RenderType = BlockRenderType.Solid;
    public Vector3 Offset = Vector3.Zero;

    public ChunkCustomVertex[] Vertices = [];
    public uint[] TextureIndexes = [];
    public uint[] Triangles = [];
}

/// <summary>
///     Crop specific block model with bend of the 'plant'.
/// </summary>
public class CropModel : BlockModel
{
    /// <summary>
    /// The default Plant mode leaves the two bottom vertices (y = 0) unanimated and animates the
    /// two top ones, so the base stays in place; any other mode is applied to every vertex. Sixteen
    /// entries are passed, and SetModelVariants reads the first four.
    /// </summary>
    public CropModel(string[] textures, CustomOrCrossBlockAnimation animation = CustomOrCrossBlockAnimation.Plant) : base(textures, false, BlockRenderType.Solid)
    {
        if (animation == CustomOrCrossBlockAnimation.Plant)
        {
            var None = CustomOrCrossBlockAnimation.None;
            SetModelVariants([None, animation, animation, None,
                None, animation, animation, None,
                None, animation, animation, None,
                None, animation, animation, None]);
        }
        else
        {
            SetModelVariants([animation, animation, animation, animation,
                animation, animation, animation, animation,
                animation, animation, animation, animation,
                animation, animation, animation, animation]);
        }
    }

    /// <summary>
    /// The array is indexed per vertex and needs at least four entries.
    /// </summary>
    public CropModel(string[] textures, CustomOrCrossBlockAnimation[] animationProperties) : base(textures, false, BlockRenderType.Solid)
    {
        SetModelVariants(animationProperties);
    }

    public override bool IsComplexData => true;

    /// <summary>
    /// Builds one quad: a plane at z = 0.8 spanning x and y from 0 to 1 and facing +Z, so its
    /// normal snaps to entry 9. The variant is NoneBlocking, which replaces the Solid type given to
    /// the base constructor, and every vertex uses texture index 0.
    /// </summary>
    private void SetModelVariants(CustomOrCrossBlockAnimation[] animation)
    {
        AvailableModels =
        [
            new()
            {
                RenderType = BlockRenderType.NoneBlocking,
                Vertices =
                [
                    new(new Vector3(0.00f, 0.00f, 0.8f), Vector2.UnitY, ConvertNormalToIndex(new Vector3(0, 0, +1f)), animation[0]),
                    new(new Vector3(0.00f, 1.00f, 0.8f), Vector2.Zero, ConvertNormalToIndex(new Vector3(0, 0, +1f)), animation[1]),
                    new(new Vector3(1.00f, 1.00f, 0.8f), Vector2.UnitX, ConvertNormalToIndex(new Vector3(0, 0, +1f)), animation[2]),
                    new(new Vector3(1.00f, 0.00f, 0.8f), Vector2.One, ConvertNormalToIndex(new Vector3(0, 0, +1f)), animation[3]),
                ],
                TextureIndexes =
                [
                    0, 0, 0, 0
                ],
                Triangles =
                [
                    0, 1, 2,
                    2, 3, 0
                ]
            }
        ];
    }
}

public class CrossModel : BlockModel
{
    /// <summary>
    /// As with crops, Plant animates only the vertices at y = 1 in each of the four quads, which
    /// are indexes 1, 2, 5, 6, 9, 10, 13 and 14, while the bottom corners stay fixed.
    /// </summary>
    public CrossModel(string[] textures, CustomOrCrossBlockAnimation animation = CustomOrCrossBlockAnimation.Plant) : base(textures, false, BlockRenderType.Solid)
    {
        if (animation == CustomOrCrossBlockAnimation.Plant)
        {
            var None = CustomOrCrossBlockAnimation.None;
            SetModelVariants([None, animation, animation, None,
                None, animation, animation, None,
                None, animation, animation, None,
                None, animation, animation, None]);
        }
        else
        {
            SetModelVariants([animation, animation, animation, animation,
                animation, animation, animation, animation,
                animation, animation, animation, animation,
                animation, animation, animation, animation]);
        }
    }

    /// <summary>
    /// Needs one entry per vertex, sixteen in all.
    /// </summary>
    public CrossModel(string[] textures, CustomOrCrossBlockAnimation[] animationProperties) : base(textures, false, BlockRenderType.Solid)
    {
        SetModelVariants(animationProperties);
    }

    public override bool IsComplexData => true;

    /// <summary>
    /// Two full-height diagonal planes run through the block between 0.15 and 0.85 in x and z. Each
    /// plane is drawn as two quads with reversed vertex order and opposite normals, so it shows
    /// from both sides; for example, the normal (1, 0, -1) snaps to entry 12. Each quad uses its
    /// own texture index, from 0 to 3.
    /// </summary>
    private void SetModelVariants(CustomOrCrossBlockAnimation[] animation)
    {
        AvailableModels =
        [
            new()
            {
                RenderType = BlockRenderType.NoneBlocking,
                Vertices =
                [
                    new(new Vector3(0.85f, 0.00f, 0.85f), Vector2.UnitY, ConvertNormalToIndex(new Vector3(+1f, 0, -1).Normalized()), animation[0]),
                    new(new Vector3(0.85f, 1.00f, 0.85f), Vector2.Zero, ConvertNormalToIndex(new Vector3(+1f, 0, -1).Normalized()), animation[1]),
                    new(new Vector3(0.15f, 1.00f, 0.15f), Vector2.UnitX, ConvertNormalToIndex(new Vector3(+1f, 0, -1).Normalized()), animation[2]),
                    new(new Vector3(0.15f, 0.00f, 0.15f), Vector2.One, ConvertNormalToIndex(new Vector3(+1f, 0, -1).Normalized()), animation[3]),

                    new(new Vector3(0.15f, 0.00f, 0.15f), Vector2.One, ConvertNormalToIndex(new Vector3(-1f, 0, +1).Normalized()), animation[4]),
                    new(new Vector3(0.15f, 1.00f, 0.15f), Vector2.UnitX, ConvertNormalToIndex(new Vector3(-1f, 0, +1).Normalized()), animation[5]),
                    new(new Vector3(0.85f, 1.00f, 0.85f), Vector2.Zero, ConvertNormalToIndex(new Vector3(-1f, 0, +1).Normalized()), animation[6]),
                    new(new Vector3(0.85f, 0.00f, 0.85f), Vector2.UnitY, ConvertNormalToIndex(new Vector3(-1f, 0, +1).Normalized()), animation[7]),

                    // Crossing the other way
                    new(new Vector3(0.85f, 0.00f, 0.15f), Vector2.UnitY, ConvertNormalToIndex(new Vector3(+1f, 0, +1).Normalized()), animation[8]),
                    new(new Vector3(0.85f, 1.00f, 0.15f), Vector2.Zero, ConvertNormalToIndex(new Vector3(+1f, 0, +1).Normalized()), animation[9]),
                    new(new Vector3(0.15f, 1.00f, 0.85f), Vector2.UnitX, ConvertNormalToIndex(new Vector3(+1f, 0, +1).Normalized()), animation[10]),
                    new(new Vector3(0.15f, 0.00f, 0.85f), Vector2.One, ConvertNormalToIndex(new Vector3(+1f, 0, +1).Normalized()), animation[11]),

                    new(new Vector3(0.15f, 0.00f, 0.85f), Vector2.One, ConvertNormalToIndex(new Vector3(-1f, 0, -1).Normalized()), animation[12]),
                    new(new Vector3(0.15f, 1.00f, 0.85f), Vector2.UnitX, ConvertNormalToIndex(new Vector3(-1f, 0, -1).Normalized()), animation[13]),
                    new(new Vector3(0.85f, 1.00f, 0.15f), Vector2.Zero, ConvertNormalToIndex(new Vector3(-1f, 0, -1).Normalized()), animation[14]),
                    new(new Vector3(0.85f, 0.00f, 0.15f), Vector2.UnitY, ConvertNormalToIndex(new Vector3(-1f, 0, -1).Normalized()), animation[15]),
                ],

                TextureIndexes =
                [
                    0, 0, 0, 0,

                    1, 1, 1, 1,

                    2, 2, 2, 2,

                    3, 3, 3, 3,
                ],
                Triangles =
                [
                    0, 1, 2,
                    2, 3, 0,

                    4, 5, 6,
                    6, 7, 4,

                    8,  9, 10,
                    10, 11, 8,

                    12, 13, 14,
                    14, 15, 12,
                ]
            }
        ];
    }
}

/// <summary>
///     Puts the model in a 0-1 block from a model for a custom block.
/// </summary>
public class CustomModel : BlockModel
{
    /// <summary>
    /// Loads an OBJ model and converts each vertex. It keeps the position and UV, snaps the normal
    /// to a table index and tags the vertex with the single animation mode given. The base
    /// constructor registers all the given textures, and the single variant is NoneBlocking with
    /// the offset stored on it.
    /// </summary>
    public CustomModel(string modelFile, string[] textures, Vector3 offset, CustomOrCrossBlockAnimation animation = CustomOrCrossBlockAnimation.None) : base(textures, threeTextureMode: false, renderType: BlockRenderType.Solid)
    {
        ChunkCustomVertex[] verts;
        uint[] faces;

        if (_loadedModels.TryGetValue(modelFile, out var value))
        {
            verts = value.Item1;
            faces = value.Item2;
        }
        else
        {
            // The loader returns vertices and face indexes, and the face indexes are used
            // unchanged as the triangle list.
            var (v, f) = OBJLoader.LoadObjModel(modelFile);

            // Convert vertices
            verts = new ChunkCustomVertex[v.Length];

            for (var i = 0; i < verts.Length; i++)
            {
                var vert = v[i];
                verts[i] = new ChunkCustomVertex(vert.Position, vert.UV, ConvertNormalToIndex(vert.Normal), animation);
            }

            faces = f;
            _loadedModels.Add(modelFile, (verts, faces));
        }

        // Every vertex gets texture index 0.
        var textureIndexes = new uint[verts.Length];
        for (var i = 0; i < verts.Length; i++)
        {
            textureIndexes[i] = 0;
        }

        OriginalTextures = textures;
        AvailableModels =
        [
            new()
            {
                RenderType = BlockRenderType.NoneBlocking,
                Vertices = verts,
                Triangles = faces,
                Offset = offset,
                TextureIndexes = textureIndexes
            }
        ];
    }

    private readonly Dictionary<string, (ChunkCustomVertex[], uint[])> _loadedModels = [];
    public override bool IsComplexData => true;
}
