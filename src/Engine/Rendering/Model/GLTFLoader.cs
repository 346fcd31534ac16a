/*
 * Loads glTF model files into GPU meshes paired with engine materials, and caches each result
 * under the path it was requested with. GetOrLoadModel turns every logical node that has a mesh
 * into a Mesh record of SubMesh primitives through ReadNodeMesh. It then builds one engine
 * Material per glTF material through ReadMaterialData, uploads each submesh, and links it to the
 * material whose name it carries. The model cache and the default material are static and shared
 * by all calls. Only indexed triangle primitives with positions, normals and UVs load; other
 * primitive types are skipped, and missing indices or attributes throw.
 */
using OpenTK.Mathematics;
using SharpGLTF.Schema2;
using StbImageSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using VoxelGame.Engine.Shaders;
using VoxelGame.Engine.UI;
using MaterialChannel = SharpGLTF.Schema2.MaterialChannel;

namespace VoxelGame.Engine.Rendering.Model
{
    public static class GLTFLoader
    {
        /// <summary>
        /// Created on the first uncached load and then shared by every submesh whose material name
        /// matches no material read from its file.
        /// </summary>
        private static Material _defaultMaterial = null;

        /// <summary>
        /// Intermediate record for one node. When the model is assembled, only Transform and
        /// SubMeshes are read.
        /// </summary>
        private class Mesh
        {
            public readonly string Name;
            public readonly Matrix4 Transform;
            public readonly SubMesh[] SubMeshes;
            /// <summary>
            /// Logical index of the glTF mesh, which several nodes may reference.
            /// </summary>
            public readonly int MeshIndex;
            public bool TangentsUsed;
            /// <summary>
            /// Logical indices of the node's visual children in the glTF node list.
            /// </summary>
            public int[] ChildrenIds;

            public Mesh(string name, Matrix4 transform, SubMesh[] subMeshes, int meshIndex)
            {
                Name = name;
                Transform = transform;
                SubMeshes = subMeshes;
                MeshIndex = meshIndex;
                ChildrenIds = System.Array.Empty<int>();
            }
        }

        /// <summary>
        /// One triangle primitive. The position, normal, UV and tangent lists are parallel, so
        /// entry i of each describes vertex i.
        /// </summary>
        private class SubMesh
        {
            public List<uint> Indicies = new List<uint>();
            public List<Vector3> Positions = new List<Vector3>();
            public List<Vector2> UVs = new List<Vector2>();
            public List<Vector3> Normals = new List<Vector3>();
            public List<Vector4> Tangents = new List<Vector4>();
            public bool TangentsUsed = false;
            public string MaterialName = "";

            public void AddIndicies(uint[] indicies)
            {
                // Each index is shifted by the count of indices already stored. ReadNodeMesh calls
                // this once on a fresh submesh, so the shift is zero and indices pass through
                // unchanged.
                uint lastIndex = (uint)Indicies.Count;

                for (int i = 0; i < indicies.Length; i++)
                {
                    Indicies.Add(indicies[i] + lastIndex);
                }
            }

            public void AddPositionNormalUv(Vector3 position, Vector3 normal, Vector2 uv)
            {
                Positions.Add(position);
                Normals.Add(normal);
                UVs.Add(uv);
            }

            public void AddPositionNormalUvTangent(Vector3 position, Vector3 normal, Vector2 uv, Vector4 realTangent)
            {
                Positions.Add(position);
                Normals.Add(normal);
                UVs.Add(uv);
                Tangents.Add(realTangent);
            }
        }

        private enum VertexType
        {
            Unknown,
            PositionUv,
            PositionNormal,
            PositionNormalUv,
            PositionNormalUvTangent
        }

        /// <summary>
        /// Keyed by the path string exactly as passed in, so two different spellings of the same
        /// file are loaded and cached separately.
        /// </summary>
        private static readonly Dictionary<string, MeshModel> _loadedModels = new Dictionary<string, MeshModel>();
        public static MeshModel GetOrLoadModel(string fileLocation)
        {
            if (_loadedModels.TryGetValue(fileLocation, out MeshModel existingModel))
            {
                return existingModel;
            }

            // Built lazily here rather than at type initialisation, so the renderer's shader and
            // the UI sprites are only read once a model is actually loaded.
            _defaultMaterial ??= new Material("Default Model Material", Renderer.StandardShader,
                                              UISprites.Get(UISpriteID.MissingTexture),
                                              UISprites.Get(UISpriteID.Blank),
                                              null, 0.0f, 1.0f, 1.0f, 0.0f);

            Console.WriteLine($"Loading GLTF file at '{fileLocation}'");

            // The path is resolved against the application base directory, not the working
            // directory. glTF validation is skipped, so malformed files are not rejected by the
            // library up front.
            ModelRoot model = ModelRoot.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileLocation),
                                              new ReadSettings()
                                              {
                                                  Validation = SharpGLTF.Validation.ValidationMode.Skip
                                              });

            List<Mesh> meshes = new List<Mesh>();

            // A mesh referenced by several nodes yields one Mesh per node, each with that node's
            // world transform. Nodes without a mesh add nothing.
            foreach (Node node in model.LogicalNodes)
            {
                ReadNodeMesh(node, ref meshes);
            }

            List<Material> materials = new List<Material>();
            foreach (var material in model.LogicalMaterials)
            {
                ReadMaterialData(material, ref materials);
            }

            List<MeshEntry> reducedMeshData = new List<MeshEntry>();
            foreach (var mesh in meshes)
            {
                SubMeshEntry[] subMeshEntries = new SubMeshEntry[mesh.SubMeshes.Length];

                for (int i = 0; i < subMeshEntries.Length; i++)
                {
                    Vertex[] vertices = new Vertex[mesh.SubMeshes[i].Positions.Count];
                    // Vertex j takes entry j of each parallel list; ReadNodeMesh has already
                    // checked that positions, normals and UVs have equal counts.
                    for (int j = 0; j < vertices.Length; j++)
                    {
                        vertices[j] = new Vertex(mesh.SubMeshes[i].Positions[j], mesh.SubMeshes[i].UVs[j], mesh.SubMeshes[i].Normals[j]);
                    }
                    // The material is chosen by name, taking the first match if several share a
                    // name. A submesh whose name matches nothing, such as the random name given to
                    // primitives without a material, gets the default material.
                    subMeshEntries[i] = new SubMeshEntry(OpenGLGen.UploadMesh(vertices, Vertex.Attributes, mesh.SubMeshes[i].Indicies.ToArray(), Renderer.StandardShader),
                                                  materials.Where(x => x.Name == mesh.SubMeshes[i].MaterialName).FirstOrDefault(_defaultMaterial));
                }

                reducedMeshData.Add(new MeshEntry()
                {
                    DefaultTransform = mesh.Transform,
                    SubMeshes = subMeshEntries
                });
            }

            MeshModel reducedModel = new MeshModel()
            {
                Children = reducedMeshData.ToArray()
            };

            // Only a model that loaded without throwing is cached, so a failed load is attempted
            // again on the next call.
            _loadedModels.Add(fileLocation, reducedModel);
            return reducedModel;
        }

        /// <summary>
        /// Converts one glTF material into an engine Material and appends it to the list. Metallic
        /// and roughness default to 0.5 and occlusion strength to 1.0 when their channels or
        /// parameters are absent.
        /// </summary>
        private static void ReadMaterialData(SharpGLTF.Schema2.Material material, ref List<Material> existingMaterials)
        {
            Texture albedo = null;
            Texture metallicRoughness = null;
            float occlusionStrength = 1.0f;
            float metallicFactor = 0.5f;
            float roughnessFactor = 0.5f;


            foreach (var channel in material.Channels)
            {
                if (channel.Key == "BaseColor" || channel.Key == "Diffuse")
                {
                    // The channel colour is the base-colour factor, applied below as a tint on
                    // whichever texture is chosen.
                    Color4 colour = new Color4(channel.Color.X, channel.Color.Y, channel.Color.Z, channel.Color.W);
                    // An image is loaded when one is attached. A texture reference without an
                    // image shows the missing-texture sprite. No texture at all uses the blank
                    // sprite, so the colour factor alone sets the look.
                    if (channel.Texture != null && channel.Texture.PrimaryImage != null)
                    {
                        albedo = ReadTextureFromChannel(channel);
                    }
                    else if (channel.Texture != null)
                    {
                        albedo = UISprites.Get(UISpriteID.MissingTexture);
                    }
                    else
                    {
                        albedo = UISprites.Get(UISpriteID.Blank);
                    }
                    // A new Texture wraps the same GL texture id with the channel colour, so the
                    // tint belongs to this material instead of being set on the loaded or shared
                    // sprite texture.
                    albedo = new Texture(albedo.Name, albedo.LoadedPath, albedo.TextureId, albedo.Target, colour);
                }
                else if (channel.Key == "MetallicRoughness")
                {
                    // A parameter that is not found falls back to 0.5 through FirstOrDefault.
                    metallicFactor = channel.Parameters.Where(x => x.Name == "MetallicFactor").Select(x => (float)x.Value).FirstOrDefault(0.5f);
                    roughnessFactor = channel.Parameters.Where(x => x.Name == "RoughnessFactor").Select(x => (float)x.Value).FirstOrDefault(0.5f);
                    if (channel.Texture != null && channel.Texture.PrimaryImage != null)
                    {
                        metallicRoughness = ReadTextureFromChannel(channel);
                    }
                    else
                    {
                        metallicRoughness = UISprites.Get(UISpriteID.Blank);
                    }
                }
                else if (channel.Key == "Occlusion")
                {
                    occlusionStrength = channel.Parameters.Where(x => x.Name == "OcclusionStrength").Select(x => (float)x.Value).FirstOrDefault(1.0f);
                    if (channel.Texture != null && channel.Texture.PrimaryImage != null)
                    {
                        // An occlusion texture makes the whole model load fail, because this throw
                        // is not caught anywhere in the loader.
                        throw new NotImplementedException("An occlusion map is present and available, we need to repack this into the red channel of roughness metallic (green blue respectively)");
                    }
                }
            }

            // A material with no BaseColor or Diffuse channel gets the missing-texture sprite,
            // with no tint applied.
            if (albedo == null)
            {
                albedo = UISprites.Get(UISpriteID.MissingTexture);
            }
            if (metallicRoughness == null)
            {
                metallicRoughness = UISprites.Get(UISpriteID.Blank);
            }

            // Unnamed materials are named after their index, the name their submeshes look for.
            existingMaterials.Add(new Material(material.Name ?? "Unnamed material " + material.LogicalIndex, Renderer.StandardShader, albedo, metallicRoughness, null, metallicFactor, roughnessFactor, occlusionStrength));
        }

        /// <summary>
        /// Creates a GL texture for the channel's primary image. Unnamed textures get a fresh GUID,
        /// so their names never collide.
        /// </summary>
        private static Texture ReadTextureFromChannel(MaterialChannel channel)
        {
            // Any mag filter other than NEAREST, including an unset one or no sampler at all, gives
            // linear filtering.
            TextureFiltering textureFiltering = channel.TextureSampler?.MagFilter == TextureInterpolationFilter.NEAREST ? TextureFiltering.Point : TextureFiltering.Linear;

            // Image bytes held in memory, as in a binary or embedded file, are decoded here.
            // Otherwise the texture is loaded from the image's source path.
            if (!channel.Texture.PrimaryImage.Content.IsEmpty)
            {
                // Decoding always asks for four RGBA components, whatever channel count the image
                // file stores.
                ImageResult texture = ImageResult.FromMemory(channel.Texture.PrimaryImage.Content.Content.ToArray(), ColorComponents.RedGreenBlueAlpha);

                return OpenGLGen.LoadTexture(texture.Width, texture.Height, texture.Data, channel.Texture.Name ?? Guid.NewGuid().ToString(), "N/A", textureFiltering, true);
            }
            else
            {
                return OpenGLGen.LoadTexture(channel.Texture.Name ?? Guid.NewGuid().ToString(), channel.Texture.PrimaryImage.Content.SourcePath, textureFiltering, true);
            }
        }

        /// <summary>
        /// Reads a node's mesh into a Mesh with one SubMesh per usable primitive, then appends it
        /// to the list.
        /// </summary>
        private static void ReadNodeMesh(Node node, ref List<Mesh> existingMeshes)
        {
            SharpGLTF.Schema2.Mesh mesh = node.Mesh;
            if (mesh == null)
            {
                Console.WriteLine("Node did not have mesh. Name: " + node.Name);
                return;
            }

            // These buffers are cleared for each primitive and replaced whenever the matching
            // attribute exists, so no data carries over between primitives.
            List<Vector3> positionsBuffer = new List<Vector3>();
            List<Vector3> normalsBuffer = new List<Vector3>();
            List<Vector2> uvsBuffer = new List<Vector2>();
            List<Vector4> tangentsBuffer = new List<Vector4>();

            bool tangentsUsed = false;

            List<SubMesh> subMeshes = new List<SubMesh>();

            foreach (MeshPrimitive primitive in mesh.Primitives)
            {
                // Points, lines and strips are skipped with a message rather than failing the
                // load.
                if (primitive.DrawPrimitiveType != PrimitiveType.TRIANGLES)
                {
                    Console.WriteLine($"Primitive of type {primitive.DrawPrimitiveType} is not supported, only triangles are supported.");
                    continue;
                }

                positionsBuffer.Clear();
                normalsBuffer.Clear();
                uvsBuffer.Clear();
                tangentsBuffer.Clear();

                if (primitive.VertexAccessors.TryGetValue("POSITION", out Accessor positionAccessor))
                {
                    positionsBuffer = positionAccessor.AsVector3Array().Select(position => new Vector3(position.X, position.Y, position.Z)).ToList();
                }

                // A primitive with no POSITION data, or an empty one, is skipped before a SubMesh
                // is created.
                if (positionsBuffer.Count == 0)
                {
                    continue;
                }

                SubMesh subMesh = new SubMesh();

                if (primitive.VertexAccessors.TryGetValue("NORMAL", out Accessor normalAccessor))
                {
                    normalsBuffer = normalAccessor.AsVector3Array().Select(normal => new Vector3(normal.X, normal.Y, normal.Z)).ToList();
                }

                if (primitive.VertexAccessors.TryGetValue("TEXCOORD_0", out Accessor uvAccessor))
                {
                    uvsBuffer = uvAccessor.AsVector2Array().Select(uv => new Vector2(uv.X, uv.Y)).ToList();
                }

                if (primitive.VertexAccessors.TryGetValue("TANGENT", out Accessor tangentsAccessor))
                {
                    tangentsBuffer = tangentsAccessor.AsVector4Array().Select(tangent => new Vector4(tangent.X, tangent.Y, tangent.Z, tangent.W)).ToList();
                }

                if (primitive.IndexAccessor != null)
                {
                    // Indices of any stored width are read as uint.
                    uint[] indices = primitive.IndexAccessor.AsIndicesArray().ToArray();

                    subMesh.AddIndicies(indices);
                }
                else
                {
                    throw new InvalidDataException("Indices are missing from the model's primitive! FAILURE");
                }

                // The layout is chosen from attribute names alone. For example, POSITION, NORMAL
                // and TEXCOORD_0 give PositionNormalUv, and adding TANGENT gives the tangent
                // variant; any other set throws in the loop below.
                VertexType vertexType = GetVertexTypeFromVertexAccessorNames(primitive.VertexAccessors.Keys.ToList());

                // Vertex i indexes each buffer at i. A normal or UV buffer longer than the
                // positions gets past this loop and is caught by the length check below.
                for (int i = 0; i < positionsBuffer.Count; i++)
                {
                    switch (vertexType)
                    {
                        case VertexType.PositionNormalUv:
                            subMesh.AddPositionNormalUv(positionsBuffer[i], normalsBuffer[i], uvsBuffer[i]);
                            break;
                        case VertexType.PositionNormalUvTangent:
                            subMesh.AddPositionNormalUvTangent(positionsBuffer[i], normalsBuffer[i], uvsBuffer[i], tangentsBuffer[i]);
                            break;
                        default:
                            throw new InvalidDataException($"The vertex type of {vertexType} is unsupported, please ensure you export normals and UVs at minimum, tangents are allowed.");
                    }
                }

                // The mesh counts as using tangents if any one of its triangle primitives has
                // them.
                if (vertexType == VertexType.PositionNormalUvTangent)
                {
                    tangentsUsed = true;
                }

                if (positionsBuffer.Count != normalsBuffer.Count ||
                    positionsBuffer.Count != uvsBuffer.Count ||
                    (subMesh.TangentsUsed && tangentsBuffer.Count != positionsBuffer.Count))
                {
                    throw new InvalidDataException("Positions, normals, and UVs much match the same length. Tangents included if they were exported.");
                }

                // A primitive without a material gets a random name, so it falls back to the default.
                subMesh.MaterialName = primitive.Material == null ? Guid.NewGuid().ToString() : primitive.Material.Name ?? "Unnamed material " + primitive.Material.LogicalIndex;

                subMeshes.Add(subMesh);
            }

            // A mesh without a name gets a GUID. The world matrix includes all parent transforms,
            // so the hierarchy is baked into each entry.
            Mesh newMesh = new Mesh(mesh.Name ?? Guid.NewGuid().ToString(), node.WorldMatrix.FromNumerics(), subMeshes.ToArray(), mesh.LogicalIndex)
            {
                TangentsUsed = tangentsUsed,
                ChildrenIds = node.VisualChildren.Select(x => x.LogicalIndex).ToArray()
            };

            existingMeshes.Add(newMesh);
        }

        /// <summary>
        /// Reinterprets the matrix's memory instead of copying it field by field. This relies on
        /// both types storing sixteen floats in the same row order.
        /// </summary>
        public static Matrix4 FromNumerics(this System.Numerics.Matrix4x4 matrix)
        {
            return Unsafe.As<System.Numerics.Matrix4x4, Matrix4>(ref matrix);
        }

        /// <summary>
        /// The checks nest in order POSITION, NORMAL, TEXCOORD_0, TANGENT. For example, POSITION
        /// with TANGENT but no NORMAL gives Unknown, because TANGENT is only checked once normals
        /// and UVs are present.
        /// </summary>
        private static VertexType GetVertexTypeFromVertexAccessorNames(List<string> vertexAccessorNames)
        {
            if (vertexAccessorNames.Contains("POSITION"))
            {
                if (vertexAccessorNames.Contains("NORMAL"))
                {
                    if (vertexAccessorNames.Contains("TEXCOORD_0"))
                    {
                        if (vertexAccessorNames.Contains("TANGENT"))
                        {
                            return VertexType.PositionNormalUvTangent;
                        }
                        else
                        {
                            return VertexType.PositionNormalUv;
                        }
                    }
                    else
                    {
                        return VertexType.PositionNormal;
                    }
                }
                else
                {
                    if (vertexAccessorNames.Contains("TEXCOORD_0"))
                    {
                        return VertexType.PositionUv;
                    }
                }
            }

            return VertexType.Unknown;
        }
    }
}
