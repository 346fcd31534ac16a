// Stands in for OpenTK 4 (not served by any registry here), written from the game's calls:
// the OpenGL functions the game and its ImGui controller call, on the machine's OpenGL through
// entry points that libglfw3 looks up for the window's current context.
using System.Text;
using OpenTK.Mathematics;
using OpenTK.Windowing.GraphicsLibraryFramework;

namespace OpenTK.Graphics.OpenGL4;

public static unsafe class GL
{
    private static IntPtr Load(string name)
    {
        IntPtr address = GLFWNative.glfwGetProcAddress(name);
        return address != IntPtr.Zero ? address : throw new EntryPointNotFoundException($"{name} (is an OpenGL context current?)");
    }

    /// <summary>Entry points, looked up together on the first GL call; the window made its context current before that.</summary>
    private static class P
    {
        /// <summary>
        /// Every field loads the first time P is touched. If the driver lacks any one of these
        /// names, that first GL call throws a TypeInitializationException wrapping the
        /// EntryPointNotFoundException, and every later call through P throws again. OpenTK instead
        /// loads its bindings when the window is created, and a missing entry point affects only
        /// calls to that function.
        /// </summary>
        public static readonly IntPtr ActiveTexture = Load("glActiveTexture"), AttachShader = Load("glAttachShader"),
            BindBuffer = Load("glBindBuffer"), BindFramebuffer = Load("glBindFramebuffer"), BindTexture = Load("glBindTexture"),
            BindVertexArray = Load("glBindVertexArray"), BlendFunc = Load("glBlendFunc"), BufferData = Load("glBufferData"),
            CheckFramebufferStatus = Load("glCheckFramebufferStatus"), Clear = Load("glClear"), ClearColor = Load("glClearColor"),
            CompileShader = Load("glCompileShader"), CreateProgram = Load("glCreateProgram"), CreateShader = Load("glCreateShader"),
            CullFace = Load("glCullFace"), DebugMessageCallback = Load("glDebugMessageCallback"), DeleteBuffers = Load("glDeleteBuffers"),
            DeleteFramebuffers = Load("glDeleteFramebuffers"),
            DeleteProgram = Load("glDeleteProgram"), DeleteShader = Load("glDeleteShader"), DeleteTextures = Load("glDeleteTextures"),
            DeleteVertexArrays = Load("glDeleteVertexArrays"), DepthFunc = Load("glDepthFunc"), DepthMask = Load("glDepthMask"),
            DetachShader = Load("glDetachShader"), Disable = Load("glDisable"), DrawBuffer = Load("glDrawBuffer"),
            DrawBuffers = Load("glDrawBuffers"), DrawElements = Load("glDrawElements"), DrawElementsBaseVertex = Load("glDrawElementsBaseVertex"),
            Enable = Load("glEnable"), EnableVertexAttribArray = Load("glEnableVertexAttribArray"),
            FramebufferTexture2D = Load("glFramebufferTexture2D"), GenBuffers = Load("glGenBuffers"), GenFramebuffers = Load("glGenFramebuffers"),
            GenTextures = Load("glGenTextures"), GenVertexArrays = Load("glGenVertexArrays"), GenerateMipmap = Load("glGenerateMipmap"),
            GenerateTextureMipmap = Load("glGenerateTextureMipmap"), GetAttribLocation = Load("glGetAttribLocation"), GetError = Load("glGetError"),
            GetShaderiv = Load("glGetShaderiv"), GetShaderInfoLog = Load("glGetShaderInfoLog"), GetUniformLocation = Load("glGetUniformLocation"),
            IsEnabled = Load("glIsEnabled"), LinkProgram = Load("glLinkProgram"), PolygonOffset = Load("glPolygonOffset"),
            ProgramUniform1i = Load("glProgramUniform1i"), ProgramUniform1f = Load("glProgramUniform1f"), ProgramUniform2f = Load("glProgramUniform2f"),
            ProgramUniform3f = Load("glProgramUniform3f"), ProgramUniform3fv = Load("glProgramUniform3fv"), ProgramUniform3ui = Load("glProgramUniform3ui"),
            ProgramUniform4f = Load("glProgramUniform4f"), ProgramUniformMatrix4fv = Load("glProgramUniformMatrix4fv"),
            ReadBuffer = Load("glReadBuffer"), Scissor = Load("glScissor"), ShaderSource = Load("glShaderSource"), TexImage2D = Load("glTexImage2D"),
            TexParameteri = Load("glTexParameteri"), TexParameterfv = Load("glTexParameterfv"), TexParameterIiv = Load("glTexParameterIiv"),
            TexStorage3D = Load("glTexStorage3D"), TexSubImage3D = Load("glTexSubImage3D"), UseProgram = Load("glUseProgram"),
            VertexAttribIPointer = Load("glVertexAttribIPointer"), VertexAttribPointer = Load("glVertexAttribPointer"), Viewport = Load("glViewport");
    }

    public static void ActiveTexture(TextureUnit texture) => ((delegate* unmanaged<uint, void>)P.ActiveTexture)((uint)texture);
    public static void AttachShader(int program, int shader) => ((delegate* unmanaged<uint, uint, void>)P.AttachShader)((uint)program, (uint)shader);
    public static void BindBuffer(BufferTarget target, int buffer) => ((delegate* unmanaged<uint, uint, void>)P.BindBuffer)((uint)target, (uint)buffer);
    public static void BindFramebuffer(FramebufferTarget target, int framebuffer) => ((delegate* unmanaged<uint, uint, void>)P.BindFramebuffer)((uint)target, (uint)framebuffer);
    public static void BindTexture(TextureTarget target, int texture) => ((delegate* unmanaged<uint, uint, void>)P.BindTexture)((uint)target, (uint)texture);
    public static void BindVertexArray(int array) => ((delegate* unmanaged<uint, void>)P.BindVertexArray)((uint)array);
    public static void BlendFunc(BlendingFactor sfactor, BlendingFactor dfactor) => ((delegate* unmanaged<uint, uint, void>)P.BlendFunc)((uint)sfactor, (uint)dfactor);

    /// <summary>size is in bytes.</summary>
    public static void BufferData(BufferTarget target, int size, IntPtr data, BufferUsageHint usage) =>
        ((delegate* unmanaged<uint, nint, void*, uint, void>)P.BufferData)((uint)target, size, (void*)data, (uint)usage);

    public static void BufferData<T>(BufferTarget target, int size, T[] data, BufferUsageHint usage) where T : unmanaged
    {
        fixed (T* p = data) BufferData(target, size, (IntPtr)p, usage);
    }

    public static FramebufferErrorCode CheckFramebufferStatus(FramebufferTarget target) => (FramebufferErrorCode)((delegate* unmanaged<uint, uint>)P.CheckFramebufferStatus)((uint)target);
    public static void Clear(ClearBufferMask mask) => ((delegate* unmanaged<uint, void>)P.Clear)((uint)mask);
    public static void ClearColor(float red, float green, float blue, float alpha) => ((delegate* unmanaged<float, float, float, float, void>)P.ClearColor)(red, green, blue, alpha);
    public static void CompileShader(int shader) => ((delegate* unmanaged<uint, void>)P.CompileShader)((uint)shader);
    public static int CreateProgram() => (int)((delegate* unmanaged<uint>)P.CreateProgram)();
    public static int CreateShader(ShaderType type) => (int)((delegate* unmanaged<uint, uint>)P.CreateShader)((uint)type);
    public static void CullFace(CullFaceMode mode) => ((delegate* unmanaged<uint, void>)P.CullFace)((uint)mode);

    /// <summary>The caller keeps the delegate alive for as long as the driver may call it.</summary>
    public static void DebugMessageCallback(DebugProc callback, IntPtr userParam) =>
        ((delegate* unmanaged<IntPtr, IntPtr, void>)P.DebugMessageCallback)(System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(callback), userParam);

    public static void DeleteBuffer(int buffer) => ((delegate* unmanaged<int, uint*, void>)P.DeleteBuffers)(1, (uint*)&buffer);
    public static void DeleteFramebuffer(int framebuffer) => ((delegate* unmanaged<int, uint*, void>)P.DeleteFramebuffers)(1, (uint*)&framebuffer);
    public static void DeleteProgram(int program) => ((delegate* unmanaged<uint, void>)P.DeleteProgram)((uint)program);
    public static void DeleteShader(int shader) => ((delegate* unmanaged<uint, void>)P.DeleteShader)((uint)shader);
    public static void DeleteTexture(int texture) => ((delegate* unmanaged<int, uint*, void>)P.DeleteTextures)(1, (uint*)&texture);
    public static void DeleteVertexArray(int array) => ((delegate* unmanaged<int, uint*, void>)P.DeleteVertexArrays)(1, (uint*)&array);
    public static void DepthFunc(DepthFunction func) => ((delegate* unmanaged<uint, void>)P.DepthFunc)((uint)func);
    public static void DepthMask(bool flag) => ((delegate* unmanaged<byte, void>)P.DepthMask)(flag ? (byte)1 : (byte)0);
    public static void DetachShader(int program, int shader) => ((delegate* unmanaged<uint, uint, void>)P.DetachShader)((uint)program, (uint)shader);
    public static void Disable(EnableCap cap) => ((delegate* unmanaged<uint, void>)P.Disable)((uint)cap);
    public static void Enable(EnableCap cap) => ((delegate* unmanaged<uint, void>)P.Enable)((uint)cap);
    public static bool IsEnabled(EnableCap cap) => ((delegate* unmanaged<uint, byte>)P.IsEnabled)((uint)cap) != 0;
    public static void DrawBuffer(DrawBufferMode buf) => ((delegate* unmanaged<uint, void>)P.DrawBuffer)((uint)buf);

    public static void DrawBuffers(int n, DrawBuffersEnum[] bufs)
    {
        fixed (DrawBuffersEnum* p = bufs) ((delegate* unmanaged<int, uint*, void>)P.DrawBuffers)(n, (uint*)p);
    }

    /// <summary>offset is a byte offset into the bound element buffer.</summary>
    public static void DrawElements(PrimitiveType mode, int count, DrawElementsType type, int offset) =>
        ((delegate* unmanaged<uint, int, uint, void*, void>)P.DrawElements)((uint)mode, count, (uint)type, (void*)offset);

    public static void DrawElementsBaseVertex(PrimitiveType mode, int count, DrawElementsType type, IntPtr indices, int basevertex) =>
        ((delegate* unmanaged<uint, int, uint, void*, int, void>)P.DrawElementsBaseVertex)((uint)mode, count, (uint)type, (void*)indices, basevertex);

    public static void EnableVertexAttribArray(int index) => ((delegate* unmanaged<uint, void>)P.EnableVertexAttribArray)((uint)index);

    public static void FramebufferTexture2D(FramebufferTarget target, FramebufferAttachment attachment, TextureTarget textarget, int texture, int level) =>
        ((delegate* unmanaged<uint, uint, uint, uint, int, void>)P.FramebufferTexture2D)((uint)target, (uint)attachment, (uint)textarget, (uint)texture, level);

    private static int Gen(IntPtr function)
    {
        uint name;
        ((delegate* unmanaged<int, uint*, void>)function)(1, &name);
        return (int)name;
    }

    public static int GenBuffer() => Gen(P.GenBuffers);
    public static int GenFramebuffer() => Gen(P.GenFramebuffers);
    public static int GenTexture() => Gen(P.GenTextures);
    public static int GenVertexArray() => Gen(P.GenVertexArrays);
    public static void GenerateMipmap(GenerateMipmapTarget target) => ((delegate* unmanaged<uint, void>)P.GenerateMipmap)((uint)target);
    public static void GenerateTextureMipmap(int texture) => ((delegate* unmanaged<uint, void>)P.GenerateTextureMipmap)((uint)texture);

    private static int NameCall(IntPtr function, int program, string name)
    {
        fixed (byte* p = Encoding.UTF8.GetBytes(name + "\0")) return ((delegate* unmanaged<uint, byte*, int>)function)((uint)program, p);
    }

    public static int GetAttribLocation(int program, string name) => NameCall(P.GetAttribLocation, program, name);
    public static int GetUniformLocation(int program, string name) => NameCall(P.GetUniformLocation, program, name);
    public static ErrorCode GetError() => (ErrorCode)((delegate* unmanaged<uint>)P.GetError)();

    /// <summary>The compile log, or "" when there is none.</summary>
    public static string GetShaderInfoLog(int shader)
    {
        const uint infoLogLength = 0x8B84;
        int length;
        ((delegate* unmanaged<uint, uint, int*, void>)P.GetShaderiv)((uint)shader, infoLogLength, &length);
        if (length <= 1) return "";
        var log = new byte[length];
        fixed (byte* p = log) ((delegate* unmanaged<uint, int, int*, byte*, void>)P.GetShaderInfoLog)((uint)shader, length, &length, p);
        return Encoding.UTF8.GetString(log, 0, length);
    }

    public static void LinkProgram(int program) => ((delegate* unmanaged<uint, void>)P.LinkProgram)((uint)program);
    public static void PolygonOffset(float factor, float units) => ((delegate* unmanaged<float, float, void>)P.PolygonOffset)(factor, units);

    public static void ProgramUniform1(int program, int location, int v0) => ((delegate* unmanaged<uint, int, int, void>)P.ProgramUniform1i)((uint)program, location, v0);
    public static void ProgramUniform1(int program, int location, float v0) => ((delegate* unmanaged<uint, int, float, void>)P.ProgramUniform1f)((uint)program, location, v0);
    public static void ProgramUniform2(int program, int location, Vector2 v) => ((delegate* unmanaged<uint, int, float, float, void>)P.ProgramUniform2f)((uint)program, location, v.X, v.Y);
    public static void ProgramUniform3(int program, int location, Vector3 v) => ((delegate* unmanaged<uint, int, float, float, float, void>)P.ProgramUniform3f)((uint)program, location, v.X, v.Y, v.Z);

    /// <summary>For a uvec3 uniform.</summary>
    public static void ProgramUniform3(int program, int location, Vector3i v) =>
        ((delegate* unmanaged<uint, int, uint, uint, uint, void>)P.ProgramUniform3ui)((uint)program, location, (uint)v.X, (uint)v.Y, (uint)v.Z);

    /// <summary>count vec3 elements from value (3 floats each).</summary>
    public static void ProgramUniform3(int program, int location, int count, float[] value)
    {
        fixed (float* p = value) ((delegate* unmanaged<uint, int, int, float*, void>)P.ProgramUniform3fv)((uint)program, location, count, p);
    }

    public static void ProgramUniform4(int program, int location, Vector4 v) => ((delegate* unmanaged<uint, int, float, float, float, float, void>)P.ProgramUniform4f)((uint)program, location, v.X, v.Y, v.Z, v.W);
    public static void ProgramUniform4(int program, int location, Color4 c) => ((delegate* unmanaged<uint, int, float, float, float, float, void>)P.ProgramUniform4f)((uint)program, location, c.R, c.G, c.B, c.A);

    /// <summary>Sends the 16 floats Row0..Row3 in order; transpose true makes GL read them as rows.</summary>
    public static void ProgramUniformMatrix4(int program, int location, bool transpose, ref Matrix4 matrix)
    {
        float* f = stackalloc float[16];
        Row(f, matrix.Row0);
        Row(f + 4, matrix.Row1);
        Row(f + 8, matrix.Row2);
        Row(f + 12, matrix.Row3);
        ((delegate* unmanaged<uint, int, int, byte, float*, void>)P.ProgramUniformMatrix4fv)((uint)program, location, 1, transpose ? (byte)1 : (byte)0, f);
    }

    private static void Row(float* f, Vector4 row)
    {
        f[0] = row.X;
        f[1] = row.Y;
        f[2] = row.Z;
        f[3] = row.W;
    }

    public static void ReadBuffer(ReadBufferMode src) => ((delegate* unmanaged<uint, void>)P.ReadBuffer)((uint)src);
    public static void Scissor(int x, int y, int width, int height) => ((delegate* unmanaged<int, int, int, int, void>)P.Scissor)(x, y, width, height);

    public static void ShaderSource(int shader, string source)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(source);
        int length = bytes.Length;
        fixed (byte* p = bytes)
        {
            byte* text = p;
            ((delegate* unmanaged<uint, int, byte**, int*, void>)P.ShaderSource)((uint)shader, 1, &text, &length);
        }
    }

    public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr pixels) =>
        ((delegate* unmanaged<uint, int, int, int, int, int, uint, uint, void*, void>)P.TexImage2D)((uint)target, level, (int)internalformat, width, height, border, (uint)format, (uint)type, (void*)pixels);

    public static void TexImage2D<T>(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, T[] pixels) where T : unmanaged
    {
        fixed (T* p = pixels) TexImage2D(target, level, internalformat, width, height, border, format, type, (IntPtr)p);
    }

    public static void TexParameter(TextureTarget target, TextureParameterName pname, int param) => ((delegate* unmanaged<uint, uint, int, void>)P.TexParameteri)((uint)target, (uint)pname, param);

    public static void TexParameter(TextureTarget target, TextureParameterName pname, float[] @params)
    {
        fixed (float* p = @params) ((delegate* unmanaged<uint, uint, float*, void>)P.TexParameterfv)((uint)target, (uint)pname, p);
    }

    public static void TexParameterI(TextureTarget target, TextureParameterName pname, int[] @params)
    {
        fixed (int* p = @params) ((delegate* unmanaged<uint, uint, int*, void>)P.TexParameterIiv)((uint)target, (uint)pname, p);
    }

    public static void TexStorage3D(TextureTarget3d target, int levels, SizedInternalFormat internalformat, int width, int height, int depth) =>
        ((delegate* unmanaged<uint, int, uint, int, int, int, void>)P.TexStorage3D)((uint)target, levels, (uint)internalformat, width, height, depth);

    public static void TexSubImage3D<T>(TextureTarget target, int level, int xoffset, int yoffset, int zoffset, int width, int height, int depth, PixelFormat format, PixelType type, T[] pixels) where T : unmanaged
    {
        fixed (T* p = pixels)
            ((delegate* unmanaged<uint, int, int, int, int, int, int, int, uint, uint, void*, void>)P.TexSubImage3D)((uint)target, level, xoffset, yoffset, zoffset, width, height, depth, (uint)format, (uint)type, p);
    }

    public static void UseProgram(int program) => ((delegate* unmanaged<uint, void>)P.UseProgram)((uint)program);

    public static void VertexAttribIPointer(int index, int size, VertexAttribIntegerType type, int stride, IntPtr offset) =>
        ((delegate* unmanaged<uint, int, uint, int, void*, void>)P.VertexAttribIPointer)((uint)index, size, (uint)type, stride, (void*)offset);

    /// <summary>offset is a byte offset into the bound array buffer.</summary>
    public static void VertexAttribPointer(int index, int size, VertexAttribPointerType type, bool normalized, int stride, int offset) =>
        ((delegate* unmanaged<uint, int, uint, byte, int, void*, void>)P.VertexAttribPointer)((uint)index, size, (uint)type, normalized ? (byte)1 : (byte)0, stride, (void*)offset);

    public static void Viewport(int x, int y, int width, int height) => ((delegate* unmanaged<int, int, int, int, void>)P.Viewport)(x, y, width, height);
}
