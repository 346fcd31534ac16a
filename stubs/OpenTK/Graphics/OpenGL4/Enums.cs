// Stands in for OpenTK 4 (not served by any registry here), written from the game's calls:
// the OpenGL enums it names, with the values of /usr/include/GL/glcorearb.h.
namespace OpenTK.Graphics.OpenGL4;

public enum EnableCap { CullFace = 0x0B44, DepthTest = 0x0B71, Blend = 0x0BE2, ScissorTest = 0x0C11, PolygonOffsetFill = 0x8037, DebugOutputSynchronous = 0x8242, DebugOutput = 0x92E0 }

public enum BlendingFactor { Zero = 0, One = 1, SrcAlpha = 0x0302, OneMinusSrcAlpha = 0x0303 }

public enum PrimitiveType { Triangles = 0x0004 }

public enum DrawElementsType { UnsignedByte = 0x1401, UnsignedShort = 0x1403, UnsignedInt = 0x1405 }

/// <summary>
/// Only the depth and color bits are named here; OpenTK's ClearBufferMask also has StencilBufferBit
/// (0x0400), so a stencil clear cannot be named through this enum.
/// </summary>
[Flags]
public enum ClearBufferMask { DepthBufferBit = 0x0100, ColorBufferBit = 0x4000 }

public enum FramebufferTarget { Framebuffer = 0x8D40 }

public enum TextureTarget { Texture2D = 0x0DE1, TextureCubeMap = 0x8513, TextureCubeMapPositiveX = 0x8515, Texture2DArray = 0x8C1A }

public enum TextureTarget3d { Texture2DArray = 0x8C1A }

public enum GenerateMipmapTarget { Texture2D = 0x0DE1, TextureCubeMap = 0x8513, Texture2DArray = 0x8C1A }

/// <summary>Texture0 + n is unit n.</summary>
public enum TextureUnit { Texture0 = 0x84C0 }

public enum PixelInternalFormat { DepthComponent = 0x1902, Rgb = 0x1907, Rgba = 0x1908, Rgb8 = 0x8051, Rgba8 = 0x8058, Rgb32f = 0x8815, Rgb16f = 0x881B, DepthComponent32f = 0x8CAC }

public enum SizedInternalFormat { Rgba8 = 0x8058 }

public enum PixelFormat { DepthComponent = 0x1902, Rgb = 0x1907, Rgba = 0x1908 }

public enum PixelType { UnsignedByte = 0x1401, Float = 0x1406 }

public enum TextureParameterName { TextureBorderColor = 0x1004, TextureMagFilter = 0x2800, TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803, TextureWrapR = 0x8072, TextureBaseLevel = 0x813C, TextureMaxLevel = 0x813D }

public enum TextureMinFilter { Nearest = 0x2600, Linear = 0x2601, NearestMipmapNearest = 0x2700, LinearMipmapNearest = 0x2701, NearestMipmapLinear = 0x2702, LinearMipmapLinear = 0x2703 }

public enum TextureMagFilter { Nearest = 0x2600, Linear = 0x2601 }

public enum TextureWrapMode { Repeat = 0x2901, ClampToBorder = 0x812D, ClampToEdge = 0x812F }

public enum FramebufferAttachment { ColorAttachment0 = 0x8CE0, ColorAttachment1, ColorAttachment2, ColorAttachment3, DepthAttachment = 0x8D00 }

public enum DrawBuffersEnum { None = 0, ColorAttachment0 = 0x8CE0, ColorAttachment1, ColorAttachment2, ColorAttachment3 }

public enum DrawBufferMode { None = 0 }

public enum ReadBufferMode { None = 0 }

/// <summary>What CheckFramebufferStatus returns.</summary>
public enum FramebufferErrorCode
{
    FramebufferUndefined = 0x8219, FramebufferComplete = 0x8CD5, FramebufferIncompleteAttachment = 0x8CD6,
    FramebufferIncompleteMissingAttachment = 0x8CD7, FramebufferIncompleteDrawBuffer = 0x8CDB, FramebufferIncompleteReadBuffer = 0x8CDC,
    FramebufferUnsupported = 0x8CDD, FramebufferIncompleteMultisample = 0x8D56, FramebufferIncompleteLayerTargets = 0x8DA8
}

public enum BufferTarget { ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893 }

public enum BufferUsageHint { StreamDraw = 0x88E0, StaticDraw = 0x88E4, DynamicDraw = 0x88E8 }

public enum VertexAttribPointerType { Byte = 0x1400, UnsignedByte, Short, UnsignedShort, Int, UnsignedInt, Float }

public enum VertexAttribIntegerType { Byte = 0x1400, UnsignedByte, Short, UnsignedShort, Int, UnsignedInt }

public enum ShaderType { FragmentShader = 0x8B30, VertexShader = 0x8B31 }

public enum CullFaceMode { Front = 0x0404, Back = 0x0405, FrontAndBack = 0x0408 }

/// <summary>
/// Three of the eight comparisons; OpenTK's DepthFunction also names Never, Equal, Greater,
/// Notequal and Gequal.
/// </summary>
public enum DepthFunction { Less = 0x0201, Lequal = 0x0203, Always = 0x0207 }

/// <summary>
/// When GetError returns a code that is not listed, such as 0x0507, which OpenTK names ContextLost,
/// it comes back here as an unnamed enum value.
/// </summary>
public enum ErrorCode
{
    NoError = 0, InvalidEnum = 0x0500, InvalidValue, InvalidOperation, StackOverflow, StackUnderflow, OutOfMemory, InvalidFramebufferOperation
}

public enum DebugSource
{
    DebugSourceApi = 0x8246, DebugSourceWindowSystem, DebugSourceShaderCompiler, DebugSourceThirdParty, DebugSourceApplication, DebugSourceOther
}

public enum DebugType
{
    DebugTypeError = 0x824C, DebugTypeDeprecatedBehavior, DebugTypeUndefinedBehavior, DebugTypePortability, DebugTypePerformance, DebugTypeOther,
    DebugTypeMarker = 0x8268, DebugTypePushGroup, DebugTypePopGroup
}

public enum DebugSeverity { DebugSeverityNotification = 0x826B, DebugSeverityHigh = 0x9146, DebugSeverityMedium, DebugSeverityLow }

/// <summary>Called by the driver with each debug message (length bytes at message, not always zero-terminated).</summary>
[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
public delegate void DebugProc(DebugSource source, DebugType type, int id, DebugSeverity severity, int length, IntPtr message, IntPtr userParam);
