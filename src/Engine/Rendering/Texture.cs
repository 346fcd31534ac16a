/*
 * Holds an already created GL texture id with its name, source path, target and tint; the tint is
 * white when none is given.
 */
using OpenTK.Mathematics;
using OpenTK.Graphics.OpenGL4;

namespace VoxelGame.Engine.Rendering;

public class Texture(
    string name,
    string loadedPath,
    int textureId,
    TextureTarget target = TextureTarget.Texture2D,
    Color4? tint = null)
{
    public string Name { get; } = name;
    public string LoadedPath { get; } = loadedPath;
    public int TextureId { get; } = textureId;
    public Color4 Tint { get; } = tint ?? Color4.White;
    
    public TextureTarget Target { get; } = target;
}
