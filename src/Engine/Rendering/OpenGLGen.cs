/*
 * Creates, uploads to and tracks OpenGL objects for the renderer: vertex buffers and vertex arrays
 * for meshes, 2D textures, texture arrays, cube maps, a deferred G-buffer and a depth-only shadow
 * map. Every buffer, vertex array, texture and framebuffer made through these helpers is added to
 * one of the static lists, so CleanUp can delete them all when the context shuts down. Meshes are
 * freed in two steps: DeleteMesh only queues them, and HandleQueuedMeshDeletion deletes their GL
 * objects later. All methods issue GL calls directly, so they need a current OpenGL context on the
 * calling thread.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using VoxelGame.Engine.Shaders;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using StbImageSharp;
using System.Collections.Generic;

namespace VoxelGame.Engine.Rendering;

public static class OpenGLGen
{
    /// <summary>
    /// Handles of vertex and element buffers made by GenBuffer; HandleQueuedMeshDeletion removes a
    /// mesh's buffers so CleanUp does not delete them again.
    /// </summary>
    private static readonly List<int> _buffers = new();
    private static readonly List<int> _vaos = new();
    private static readonly List<int> _textures = new();
    private static readonly List<int> _frameBuffers = new();

    /// <summary>
    /// Meshes waiting for HandleQueuedMeshDeletion; DeleteMesh only enqueues, so it makes no GL
    /// call itself.
    /// </summary>
    private static readonly Queue<Mesh> _meshesToDelete = new();

    public static int GenBuffer()
    {
        int buffer = GL.GenBuffer();
        _buffers.Add(buffer);
        return buffer;
    }

    public static int GenVAO()
    {
        int vao = GL.GenVertexArray();
        _vaos.Add(vao);
        return vao;
    }

    /// <summary>
    /// Colour attachments 0-3 are positions, normals, albedo and occlusion-roughness-metallic, the
    /// order the deferred fragment shaders write them in. Every texture samples with Nearest.
    /// </summary>
    public static GBufferInfo GenGBuffer(Vector2i size)
    {
        int fbo = GL.GenFramebuffer();
        _frameBuffers.Add(fbo);
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);

        // Makes a tracked texture with Nearest filtering and attaches it to the bound framebuffer;
        // no storage exists yet, so the framebuffer stays incomplete until RecreateGBuffer
        // allocates it.
        int Attach(FramebufferAttachment attachment)
        {
            int texture = GenerateTexture();
            GL.BindTexture(TextureTarget.Texture2D, texture);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, attachment, TextureTarget.Texture2D, texture, 0);
            return texture;
        }

        // C# evaluates arguments left to right, so the five textures are generated and attached in
        // the order position, normal, albedo, ORM, depth.
        var info = new GBufferInfo(fbo, Attach(FramebufferAttachment.ColorAttachment0), Attach(FramebufferAttachment.ColorAttachment1),
            Attach(FramebufferAttachment.ColorAttachment2), Attach(FramebufferAttachment.ColorAttachment3), Attach(FramebufferAttachment.DepthAttachment), size);
        // Enables four fragment outputs so a single draw writes all colour attachments; depth is
        // not a draw buffer and is written through the depth test.
        GL.DrawBuffers(4, new[] { DrawBuffersEnum.ColorAttachment0, DrawBuffersEnum.ColorAttachment1, DrawBuffersEnum.ColorAttachment2, DrawBuffersEnum.ColorAttachment3 });

        // The storage, in the G-buffer's formats, is allocated where a resize reallocates it.
        RecreateGBuffer(info, size);
        return info;
    }

    /// <summary>
    /// Reallocates every G-buffer texture at the new size without changing any handle, so
    /// attachments and anything holding GBufferInfo stay valid; for example, a resize to 1920x1080
    /// gives each texture 1920x1080 texels.
    /// </summary>
    public static void RecreateGBuffer(GBufferInfo info, Vector2i size)
    {
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, info.FBO);

        GL.BindTexture(TextureTarget.Texture2D, info.Normals);
        // Normals use half floats, which keep signed values outside 0..1 that an 8-bit format
        // would clamp.
        GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgb16f, size.X, size.Y, 0, PixelFormat.Rgb, PixelType.Float, nint.Zero);

        GL.BindTexture(TextureTarget.Texture2D, info.Albedos);
        GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgb8, size.X, size.Y, 0, PixelFormat.Rgb, PixelType.UnsignedByte, nint.Zero);

        GL.BindTexture(TextureTarget.Texture2D, info.OcclusionRoughnessMetallic);
        GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgb8, size.X, size.Y, 0, PixelFormat.Rgb, PixelType.UnsignedByte, nint.Zero);

        GL.BindTexture(TextureTarget.Texture2D, info.Positions);
        // Positions use full 32-bit floats because world coordinates exceed the range and
        // precision of half floats.
        GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgb32f, size.X, size.Y, 0, PixelFormat.Rgb, PixelType.Float, nint.Zero);

        GL.BindTexture(TextureTarget.Texture2D, info.Depth);
        GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.DepthComponent, size.X, size.Y, 0, PixelFormat.DepthComponent, PixelType.Float, nint.Zero);

        // Records the new size so later resizes and viewport setup can compare against it.
        info.Size = size;

        GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
    }

    public static ShadowBufferInfo GenShadowMap(int size) //Generates a shadow map.
    {

        // Builds a square, depth-only framebuffer of size by size texels.
        int fbo = GL.GenFramebuffer();
        _frameBuffers.Add(fbo);
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);

        int depthMap = GenerateTexture();
        GL.BindTexture(TextureTarget.Texture2D, depthMap);
        GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.DepthComponent32f, size, size, 0, PixelFormat.DepthComponent, PixelType.Float, nint.Zero);
        GL.TexParameterI(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, new int[] { (int)TextureMagFilter.Nearest });
        GL.TexParameterI(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, new int[] { (int)TextureMagFilter.Nearest });
        GL.TexParameterI(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, new int[] { (int)TextureWrapMode.ClampToBorder });
        GL.TexParameterI(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, new int[] { (int)TextureWrapMode.ClampToBorder });
        
        // Clamp-to-border with a border depth of 1.0 means lookups outside the map read the
        // far-plane depth.
        float[] borderColor = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureBorderColor, borderColor);

        GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, TextureTarget.Texture2D, depthMap, 0);
        // There is no colour attachment, so colour draw and read buffers are disabled; otherwise
        // the framebuffer would report incomplete.
        GL.DrawBuffer(DrawBufferMode.None);
        GL.ReadBuffer(ReadBufferMode.None);

        // An incomplete framebuffer is only logged; the handles are still returned.
        if (GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer) != FramebufferErrorCode.FramebufferComplete)
        {
            Console.WriteLine("Framebuffer not complete! Error: " + GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer).ToString());
        }

        GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        return new ShadowBufferInfo(fbo, depthMap, size);
    }

    /// <summary>
    /// Replaces the depth texture's storage at the new square size while keeping the same
    /// framebuffer and texture handles.
    /// </summary>
    public static void RecreateShadowBuffer(ShadowBufferInfo info, int size)
    {
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, info.FBO);
        GL.BindTexture(TextureTarget.Texture2D, info.Depth);
        GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.DepthComponent32f, size, size, 0, PixelFormat.DepthComponent, PixelType.Float, nint.Zero);

        info.Size = size;
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
    }

    /// <summary>
    /// The VAO is bound first, so the element buffer binding and every attribute pointer below are
    /// recorded into it. The byte size is count times the struct size; for example, 100 vertices of
    /// a 32-byte struct upload 3200 bytes.
    /// </summary>
    public static unsafe Mesh UploadMesh<T>(T[] vertices, VertexAttributes attributes, uint[] indicies, Shader _shader, BufferUsageHint usageHint = BufferUsageHint.StaticDraw) where T : unmanaged
    {
        int vao = GenVAO();

        GL.BindVertexArray(vao);

        int vbo = GenBuffer();
        GL.BindBuffer(BufferTarget.ArrayBuffer, vbo);
        GL.BufferData(BufferTarget.ArrayBuffer, vertices.Length * sizeof(T), vertices, usageHint);

        int ebo = GenBuffer();
        GL.BindBuffer(BufferTarget.ElementArrayBuffer, ebo);
        GL.BufferData(BufferTarget.ElementArrayBuffer, indicies.Length * sizeof(uint), indicies, usageHint);

        for (int i = 0; i < attributes.Attributes.Length; i++)
        {
            var attribute = attributes.Attributes[i];

            // Each attribute is looked up by name in the given shader, so the VAO layout matches
            // that shader's locations.
            int loc = _shader.GetAttribLocation(attribute.Name);
            
            // A name the shader lacks, or one the shader compiler removed as unused, returns -1;
            // that attribute is skipped and the rest are still set up.
            if (loc == -1)
            {
                Console.WriteLine($"[ERROR]: Attribute '{attribute.Name}' not found in shader! Skipping...");
                continue;
            }

            // A normalized integer attribute, such as a packed colour, is read as floats.
            if (AttributeIsInt(attribute.Type) && !attribute.Normalized)
            {
                // This cast works because the integer component types share their GL enum values
                // with the pointer-type enum.
                var intType = (VertexAttribIntegerType)attribute.Type;
                // Offsets are byte offsets into the bound VBO, passed as a pointer as the API
                // requires.
                GL.VertexAttribIPointer(loc, attribute.Size, intType, attribute.Stride, new IntPtr(attribute.Offset));
            }
            else
            {
                GL.VertexAttribPointer(loc, attribute.Size, attribute.Type, attribute.Normalized, attribute.Stride, attribute.Offset);
            }

            GL.EnableVertexAttribArray(loc);
        }

        // Unbinding the VAO keeps later buffer binds elsewhere from changing this mesh's recorded
        // state.
        GL.BindVertexArray(0);

        return new Mesh(vertices.Length, indicies.Length, vao, vbo, ebo);
    }

    /// <summary>
    /// Re-uploads data into the mesh's existing buffers; BufferData reallocates storage to the new
    /// sizes. The attribute layout set by UploadMesh is kept, so T must keep the same field layout.
    /// </summary>
    public static unsafe Mesh UpdateMesh<T>(Mesh info, T[] vertices, uint[] indicies, BufferUsageHint usageHint = BufferUsageHint.StaticDraw) where T : unmanaged
    {
        GL.BindVertexArray(info.VAO);

        GL.BindBuffer(BufferTarget.ArrayBuffer, info.VBO);
        GL.BufferData(BufferTarget.ArrayBuffer, vertices.Length * sizeof(T), vertices, usageHint);

        GL.BindBuffer(BufferTarget.ElementArrayBuffer, info.EBO);
        GL.BufferData(BufferTarget.ElementArrayBuffer, indicies.Length * sizeof(uint), indicies, usageHint);

        GL.BindVertexArray(0);

        // A new Mesh with updated counts is returned, but it shares the GL handles with info.
        return new Mesh(vertices.Length, indicies.Length, info.VAO, info.VBO, info.EBO);
    }

    /// <summary>
    /// True for the six integer component types, which UploadMesh routes to VertexAttribIPointer
    /// when they are not normalized.
    /// </summary>
    private static bool AttributeIsInt(VertexAttribPointerType type)
    {
        return type switch
        {
            VertexAttribPointerType.Byte or VertexAttribPointerType.UnsignedByte or VertexAttribPointerType.Short or VertexAttribPointerType.UnsignedShort or VertexAttribPointerType.Int or VertexAttribPointerType.UnsignedInt => true,
            _ => false
        };
    }

    /// <summary>
    /// data must hold tightly packed RGBA8 pixels, width times height times 4 bytes; for example,
    /// 16x16 needs 1024 bytes.
    /// </summary>
    public static Texture LoadTexture(int width, int height, byte[] data, string name = "Unknown", string path = "Unknown path", TextureFiltering filtering = TextureFiltering.Point, bool useAndGenerateMipMaps = true) //use 0 for point filtering and 1 for linear filtering
    {
        try
        {
            int handle = GenerateTexture();

            GL.BindTexture(TextureTarget.Texture2D, handle);

            TextureMinFilter filter;
            TextureMagFilter magFilter;

            if (useAndGenerateMipMaps)
            {
                // With mipmaps, minification picks between mip levels; magnification never uses
                // mipmaps, so its filter is the same in both branches.
                filter = filtering switch { TextureFiltering.Point => TextureMinFilter.NearestMipmapNearest, _ => TextureMinFilter.LinearMipmapLinear };

                magFilter = filtering switch { TextureFiltering.Point => TextureMagFilter.Nearest, _ => TextureMagFilter.Linear };
            }
            else
            {
                filter = filtering switch { TextureFiltering.Point => TextureMinFilter.Nearest, _ => TextureMinFilter.Linear };

                magFilter = filtering switch { TextureFiltering.Point => TextureMagFilter.Nearest, _ => TextureMagFilter.Linear };
            }

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)magFilter);

            // The level-0 image is uploaded before GenerateMipmap, which derives the smaller
            // levels from it.
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, data);
            
            if (useAndGenerateMipMaps)
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);

            // Unbinding keeps later texture parameter calls from changing this texture.
            GL.BindTexture(TextureTarget.Texture2D, 0);
            return new Texture(name, path, handle, TextureTarget.Texture2D);

        }
        catch (IOException e)
        {
            Console.WriteLine("Failed to load binary texture data error: " + e);
            throw;
        }
    }

    public static Texture LoadTexture(string name, string filepath, TextureFiltering filtering = TextureFiltering.Point, bool useAndGenerateMipMaps = true) //use 0 for point filtering and 1 for linear filtering
    {
        try
        {
            // StbImageSharp decodes any supported file and expands it to four channels, matching
            // the RGBA upload below.
            ImageResult result = ImageResult.FromMemory(File.ReadAllBytes(filepath), ColorComponents.RedGreenBlueAlpha);

            int handle = GenerateTexture();

            GL.BindTexture(TextureTarget.Texture2D, handle);

            TextureMinFilter filter;
            TextureMagFilter magFilter;

            if (useAndGenerateMipMaps)
            {
                filter = filtering switch { TextureFiltering.Point => TextureMinFilter.NearestMipmapNearest, _ => TextureMinFilter.LinearMipmapLinear };

                magFilter = filtering switch { TextureFiltering.Point => TextureMagFilter.Nearest, _ => TextureMagFilter.Linear };
            }
            else
            {
                filter = filtering switch { TextureFiltering.Point => TextureMinFilter.Nearest, _ => TextureMinFilter.Linear };

                magFilter = filtering switch { TextureFiltering.Point => TextureMagFilter.Nearest, _ => TextureMagFilter.Linear };
            }

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)magFilter);

            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, result.Width, result.Height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, result.Data);

            if (useAndGenerateMipMaps)
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);

            GL.BindTexture(TextureTarget.Texture2D, 0);
            return new Texture(name, filepath, handle, TextureTarget.Texture2D);

        }
        catch (IOException e)
        {
            Console.WriteLine($"Failed to load texture at {filepath}, error: " + e);
            throw;
        }
    }

    /// <summary>
    /// All layers share one immutable storage of width by height; the level count covers the chain
    /// down to 1x1, e.g. 64x32 gives Floor(Log2(64)) + 1 = 7 levels.
    /// </summary>
    public static Texture LoadTextureArray(string name, string[] files, int width, int height)
    {
        var mipmaps = 1 + (int)MathHelper.Floor(MathHelper.Log2(MathHelper.Max(width, height)));

        int handle = GenerateTexture();

        GL.BindTexture(TextureTarget.Texture2DArray, handle);

        // Storage is fixed before upload; each file becomes layer i, so files must be in the order
        // shaders index them.
        GL.TexStorage3D(TextureTarget3d.Texture2DArray, mipmaps, SizedInternalFormat.Rgba8, width, height, files.Length);

        try
        {

            for (int i = 0; i < files.Length; i++)
            {
                Console.WriteLine("Loading texture for texture array: " + files[i] + ", index of: " + i.ToString());

                ImageResult result = ImageResult.FromMemory(File.ReadAllBytes(files[i]), ColorComponents.RedGreenBlueAlpha);

                // Each image is written to level 0 of its layer from the origin at its own decoded
                // size.
                GL.TexSubImage3D(TextureTarget.Texture2DArray, 0, 0, 0, i, result.Width, result.Height, 1, PixelFormat.Rgba, PixelType.UnsignedByte, result.Data);
            }
        }
        catch (IOException e)
        {
            var s = "";
            for (int i = 0; i < files.Length; i++)
            {
                s += files[i] + ", ";
            }
            // Drops the trailing separator from the joined path list before logging.
            s = s.Substring(0, s.Length - ", ".Length);
            Console.Write("Failed to load texture array in one of the following paths: " + s + "Exception: " + e);
            throw;
        }

        //Mip maps
        GL.GenerateTextureMipmap(handle);

        // A fresh one-element int array is zero, so the base level is 0.
        GL.TexParameterI(TextureTarget.Texture2DArray, TextureParameterName.TextureBaseLevel, new int[1]);
        GL.TexParameterI(TextureTarget.Texture2DArray, TextureParameterName.TextureMaxLevel, new int[] { mipmaps });

        // Reads the nearest texel within each level and blends between the two nearest mip levels.
        GL.TexParameterI(TextureTarget.Texture2DArray, TextureParameterName.TextureMinFilter, new int[] { (int)TextureMinFilter.NearestMipmapLinear });
        GL.TexParameterI(TextureTarget.Texture2DArray, TextureParameterName.TextureMagFilter, new int[] { (int)TextureMagFilter.Nearest });
        GL.TexParameterI(TextureTarget.Texture2DArray, TextureParameterName.TextureWrapS, new int[] { (int)TextureWrapMode.ClampToEdge });
        GL.TexParameterI(TextureTarget.Texture2DArray, TextureParameterName.TextureWrapT, new int[] { (int)TextureWrapMode.ClampToEdge });

        return new Texture(name, files[0], handle, TextureTarget.Texture2DArray);
    }

    /// <summary>
    /// Face i is written to PositiveX + i, so files are read in the order +X, -X, +Y, -Y, +Z, -Z.
    /// </summary>
    public static Texture LoadCubeMap(string name, string[] files)
    {
        int handle = GenerateTexture();
        GL.BindTexture(TextureTarget.TextureCubeMap, handle);

        try
        {
            for (int i = 0; i < files.Length; i++)
            {
                ImageResult result = ImageResult.FromMemory(File.ReadAllBytes(files[i]), ColorComponents.RedGreenBlueAlpha);
                // Decoded RGBA data is stored in an RGB internal format, so alpha is dropped.
                GL.TexImage2D(TextureTarget.TextureCubeMapPositiveX + i, 0, PixelInternalFormat.Rgb, result.Width, result.Height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, result.Data);
            }
        }
        catch (IOException e)
        {
            Console.WriteLine("Failed to load texture for cubemap, error: " + e);
            throw;
        }
        // The minification filter is linear without mipmaps, since no mip levels are generated for
        // the cube map.
        GL.TexParameterI(TextureTarget.TextureCubeMap, TextureParameterName.TextureMinFilter, new int[]{ (int)TextureMagFilter.Linear});
        GL.TexParameterI(TextureTarget.TextureCubeMap, TextureParameterName.TextureMagFilter, new int[] { (int)TextureMagFilter.Linear });
        GL.TexParameterI(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapS, new int[] { (int)TextureWrapMode.ClampToEdge });
        GL.TexParameterI(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapT, new int[] { (int)TextureWrapMode.ClampToEdge });
        // The R coordinate is clamped as well, so lookups near cube edges stay within one face.
        GL.TexParameterI(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapR, new int[] { (int)TextureWrapMode.ClampToEdge });

        return new Texture(name, files[0], handle, TextureTarget.TextureCubeMap);
    }

    /// <summary>
    /// Deferral lets a mesh be released from code without GL access; the objects stay alive until
    /// HandleQueuedMeshDeletion runs.
    /// </summary>
    public static void DeleteMesh(Mesh mesh)
    {
        _meshesToDelete.Enqueue(mesh);
    }

    /// <summary>
    /// Must run where the GL context is current; drains the whole queue and ignores null entries.
    /// </summary>
    public static void HandleQueuedMeshDeletion()
    {
        while (_meshesToDelete.TryDequeue(out var mesh))
        {
            if (mesh != null)
            {
                GL.DeleteBuffer(mesh.EBO);
                GL.DeleteBuffer(mesh.VBO);
                GL.DeleteVertexArray(mesh.VAO);

                // Removing the handles from the tracking lists stops CleanUp from deleting them a
                // second time.
                _vaos.Remove(mesh.VAO);
                _buffers.Remove(mesh.VBO);
                _buffers.Remove(mesh.EBO);
            }
        }
    }

    /// <summary>
    /// Every texture in this class comes from here so CleanUp can release it.
    /// </summary>
    public static int GenerateTexture()
    {
        int handle = GL.GenTexture();
        _textures.Add(handle);
        return handle;
    }

    /// <summary>
    /// Deletes everything still tracked, in the order buffers, vertex arrays, textures,
    /// framebuffers; the array buffer binding is cleared first.
    /// </summary>
    public static void CleanUp()
    {
        GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

        foreach (var buffer in _buffers)
        {
            GL.DeleteBuffer(buffer);
        }

        foreach (var vao in _vaos)
        {
            GL.DeleteVertexArray(vao);
        }

        foreach (var texture in _textures)
        {
            GL.DeleteTexture(texture);
        }

        foreach (var frameBuffer in _frameBuffers)
        {
            GL.DeleteFramebuffer(frameBuffer);
        }
    }
}
