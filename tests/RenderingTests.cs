/*
 * Checks that custom-block OBJ files, glTF models and their materials load correctly, and that a
 * mesh upload sets up a normalized byte vertex attribute. Each source file is written by Write
 * into its own temporary folder and loaded inside Game.Run. The assertions then read back
 * triangles, vertices, materials or OpenGL attribute state. Both glTF tests use the same triangle
 * built by Gltf and differ only in the material JSON.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL4;
using VoxelGame.Engine.Rendering;
using VoxelGame.Engine.Rendering.Model;
using VoxelGame.Engine.Shaders;

namespace VoxelGame.Tests;

public class RenderingTests
{
    private static readonly string[] _leaf = ["./BaseGame/Blocks/Textures/Leaf.png"];

    /// <summary>A file in a fresh temp folder, as a block's custom model or a glTF model is read.</summary>
    private static string Write(string name, string text)
    {
        // Each call gets a new Guid-named folder, so files with the same name never clash between
        // tests, such as the tex.png that sits beside each model.gltf.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vg-render-" + Guid.NewGuid())).FullName;
        File.WriteAllText(Path.Combine(folder, name), text);
        return Path.Combine(folder, name);
    }

    [Fact]
    public void ObjWithMaterialSmoothingGroupAndBlankLinesBetweenFacesLoads()
    {
        // The two faces give six indices. The second face lists v1, v3 and v4, so Triangles[5] is
        // v4 at (0,1,0). The blank lines, "s off", "g back" and the repeated usemtl sit between
        // and after the faces.
        string obj = "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvn 0 0 1\nvt 0 0\nvt 1 0\nvt 1 1\n" +
                     "usemtl Leaf\ns off\nf 1/1/1 2/2/1 3/3/1\n\ng back\nusemtl Leaf\nf 1/1/1 3/3/1 4/2/1\n\n";
        Game.Run(() =>
        {
            ModelVariant model = new CustomModel(Write("quad.obj", obj), _leaf, Vector3.Zero).AvailableModels[0];
            Assert.Equal(6, model.Triangles.Length);
            Assert.Equal(new Vector3(0, 1, 0), model.Vertices[model.Triangles[5]].Position);
        });
    }

    [Fact]
    public void ObjCubeCornersKeepEachFacesNormalAndUv()
    {
        // Eight shared corners (index 1 + x + 2y + 4z), one normal per face, four UVs per face.
        int[][] faces = [[2, 4, 8, 6], [1, 5, 7, 3], [3, 4, 8, 7], [1, 2, 6, 5], [5, 6, 8, 7], [1, 3, 4, 2]];
        // Bit 0 of i gives x, bit 1 gives y and bit 2 gives z, so i = 6 gives (0,1,1), which is
        // OBJ vertex 7.
        Vector3[] corners = Enumerable.Range(0, 8).Select(i => new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1)).ToArray();
        Vector2[] uvs = [new(0, 0), new(1, 0), new(1, 1), new(0, 1)];
        // Each quad is written as two triangles, (f0,f1,f2) and (f0,f2,f3), using UVs 1 to 4 and
        // normal n+1.
        string obj = string.Concat(corners.Select(c => string.Create(CultureInfo.InvariantCulture, $"v {c.X} {c.Y} {c.Z}\n"))) +
                     "vn 1 0 0\nvn -1 0 0\nvn 0 1 0\nvn 0 -1 0\nvn 0 0 1\nvn 0 0 -1\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n" +
                     string.Concat(faces.Select((f, n) => $"f {f[0]}/1/{n + 1} {f[1]}/2/{n + 1} {f[2]}/3/{n + 1}\nf {f[0]}/1/{n + 1} {f[2]}/3/{n + 1} {f[3]}/4/{n + 1}\n"));
        Game.Run(() =>
        {
            ModelVariant model = new CustomModel(Write("cube.obj", obj), _leaf, Vector3.Zero).AvailableModels[0];
            Assert.Equal(36, model.Triangles.Length);
            // Maps a slot within a face's six indices back to its quad corner. For example, slot 7
            // is face 1, corner 1, so faces[1][1] = 5 gives position (0,0,1) and UV (1,0).
            int[] corner = [0, 1, 2, 0, 2, 3];
            for (int slot = 0; slot < 36; slot++)
            {
                ChunkCustomVertex vertex = model.Vertices[model.Triangles[slot]];
                Assert.Equal(corners[faces[slot / 6][corner[slot % 6]] - 1], vertex.Position);
                Assert.Equal(uvs[corner[slot % 6]], new Vector2(vertex.UV.X, vertex.UV.Y));
            }
            // Every corner of a face carries that face's normal, and the six faces differ.
            uint[][] normals = faces.Select((_, n) => model.Triangles.Skip(n * 6).Take(6).Select(i => model.Vertices[i].Data & 31).Distinct().ToArray()).ToArray();
            Assert.All(normals, n => Assert.Single(n));
            Assert.Equal(6, normals.Select(n => n[0]).Distinct().Count());
        });
    }

    /// <summary>
    /// A glTF triangle with position, normal and UV, whose one material is given as JSON; its
    /// texture 0 shows tex.png and names no sampler.
    /// </summary>
    private static string Gltf(string material)
    {
        // The data is 24 floats (96 bytes) followed by three ushort indices (6 bytes), which
        // matches byteLength 102 and the two bufferViews.
        using var data = new MemoryStream();
        // leaveOpen keeps the stream readable after the writer is disposed, and disposing the
        // writer flushes it before ToArray runs.
        using (var writer = new BinaryWriter(data, System.Text.Encoding.UTF8, true))
        {
            foreach (float f in new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1 }) writer.Write(f);
            foreach (ushort i in new ushort[] { 0, 1, 2 }) writer.Write(i);
        }
        // Each VEC3 accessor covers 3 × 12 = 36 bytes, so normals start at 36 and UVs at 72. The
        // buffer is embedded as a base64 data URI, so only the image needs its own file.
        string path = Write("model.gltf", $$"""
            {"asset":{"version":"2.0"},"scene":0,"scenes":[{"nodes":[0]}],"nodes":[{"mesh":0}],
             "meshes":[{"primitives":[{"attributes":{"POSITION":0,"NORMAL":1,"TEXCOORD_0":2},"indices":3,"material":0}]}],
             "materials":[{{material}}],"textures":[{"source":0}],"images":[{"uri":"tex.png"}],
             "buffers":[{"byteLength":102,"uri":"data:application/octet-stream;base64,{{Convert.ToBase64String(data.ToArray())}}"}],
             "bufferViews":[{"buffer":0,"byteOffset":0,"byteLength":96},{"buffer":0,"byteOffset":96,"byteLength":6}],
             "accessors":[{"bufferView":0,"byteOffset":0,"componentType":5126,"count":3,"type":"VEC3","min":[0,0,0],"max":[1,1,0]},
                          {"bufferView":0,"byteOffset":36,"componentType":5126,"count":3,"type":"VEC3"},
                          {"bufferView":0,"byteOffset":72,"componentType":5126,"count":3,"type":"VEC2"},
                          {"bufferView":1,"componentType":5123,"count":3,"type":"SCALAR"}]}
            """);
        // The image URI is relative, so the blank texture is copied next to the model under the
        // name tex.png.
        File.Copy("./Engine/Textures/Blank.png", Path.Combine(Path.GetDirectoryName(path)!, "tex.png"));
        return path;
    }

    [Fact]
    public void GltfMaterialWithoutNameIsUsed()
    {
        string path = Gltf("""{"pbrMetallicRoughness":{"baseColorFactor":[1,0,0,1]}}""");
        Game.Run(() =>
        {
            Material material = GLTFLoader.GetOrLoadModel(path).Children.Single().SubMeshes.Single().Material;
            Assert.Equal((1f, 0f, 0f), (material.Albedo!.Tint.R, material.Albedo.Tint.G, material.Albedo.Tint.B));
        });
    }

    [Fact]
    public void GltfTextureWithoutSamplerLoads()
    {
        string path = Gltf("""{"name":"Painted","pbrMetallicRoughness":{"baseColorTexture":{"index":0}}}""");
        Game.Run(() =>
        {
            Material material = GLTFLoader.GetOrLoadModel(path).Children.Single().SubMeshes.Single().Material;
            Assert.Equal("Painted", material.Name);
            // A texture id that differs from the missing-texture sprite shows that tex.png itself
            // was loaded.
            Assert.NotEqual(UISprites.Get(UISpriteID.MissingTexture).TextureId, material.Albedo!.TextureId);
        });
    }

    private delegate void GetVertexAttribiv(int index, int name, out int value);

    /// <summary>
    /// glGetVertexAttribiv is fetched through GLFW's proc address and called through the delegate
    /// declared above.
    /// </summary>
    [DllImport("libglfw.so.3")]
    private static extern IntPtr glfwGetProcAddress(string name);

    [Fact]
    public void NormalizedByteAttributeIsReadAsFloats()
    {
        string vertex = Write("colour.vertex", "#version 440 core\nin vec4 colour;\nvoid main() { gl_Position = colour; }\n");
        string fragment = Write("colour.frag", "#version 440 core\nout vec4 fragColor;\nvoid main() { fragColor = vec4(1.0); }\n");
        Game.Run(() =>
        {
            var shader = new Shader(vertex, fragment);
            // Uploads one vertex packed into a single uint, one index, and a four-component
            // unsigned-byte attribute flagged as normalized.
            Mesh mesh = OpenGLGen.UploadMesh(new uint[] { 0xFF8000FF }, new VertexAttributes(new VertexAttribute("colour", 4, VertexAttribPointerType.UnsignedByte, true, 4, 0)), new uint[] { 0 }, shader);
            var get = Marshal.GetDelegateForFunctionPointer<GetVertexAttribiv>(glfwGetProcAddress("glGetVertexAttribiv"));
            // Vertex attribute queries read the state of the bound vertex array, so the mesh's VAO
            // is bound first.
            GL.BindVertexArray(mesh.VAO);
            get(shader.GetAttribLocation("colour"), 0x88FD, out int integer); // GL_VERTEX_ATTRIB_ARRAY_INTEGER
            get(shader.GetAttribLocation("colour"), 0x886A, out int normalized); // GL_VERTEX_ATTRIB_ARRAY_NORMALIZED
            // Cleanup runs before the assertion, so a failed check still frees the VAO, the mesh
            // and the shader.
            GL.BindVertexArray(0);
            OpenGLGen.DeleteMesh(mesh);
            shader.Dispose();
            // The expected result is 0 for integer and 1 for normalized, so the shader's vec4
            // receives the bytes as floats.
            Assert.Equal((0, 1), (integer, normalized));
        });
    }
}
