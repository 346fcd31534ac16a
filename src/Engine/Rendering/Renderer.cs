/*
 * Collects draw requests during a frame and turns them into an OpenGL frame: a deferred G-buffer
 * pass, a sun shadow pass, a full-screen lighting pass, then forward-rendered objects and a
 * skybox. Callers pass RenderInfo values to the static Queue. Queue files each model matrix in the
 * single live instance's bins by shader path, then material, then mesh. Render adds to the clock,
 * calls the world's Render once it is ready, runs the pipeline, empties both bins and then runs
 * the UI. GlobalCamera and the time of day feed every stage, and the lazily created G-buffer and
 * shadow buffer persist between frames.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Engine.Chunks;
using VoxelGame.Engine.Rendering.ImGUI;
using VoxelGame.Engine.Shaders;
using VoxelGame.Engine.UI;
using Color4 = OpenTK.Mathematics.Color4;
using Shader = VoxelGame.Engine.Shaders.Shader;

namespace VoxelGame.Engine.Rendering;

// Renders objects to the framebuffer
// Can be used to queue objects for rendering, added to the queue, and then rendered.
public class Renderer
{
    /// <summary>
    /// Only one instance may exist because Queue reaches the bins through Instance; a second
    /// construction throws before any shader or mesh is created.
    /// </summary>
    internal Renderer()
    {
        if (Instance != null) throw new Exception("Unexpected secondary instantiation of RenderEngine! This is a global singleton!!!");
        Instance = this;

        StandardShader = new Shader("./Engine/Shaders/basic.vertex", "./Engine/Shaders/basic.frag");

        // Starting camera pose; every pass reads this shared static, so changing it moves both the
        // first view and the shadowed area.
        GlobalCamera = new Camera
        {
            Fov = 70,
            Position = new Vector3(48, 106, 52),
            Rotation = Quaternion.FromEulerAngles(0,0,0)
        };

        _lightingPassShader = new Shader("./Engine/Shaders/Lighting/quad.vertex", "./Engine/Shaders/Lighting/lighting.frag");

        _blueNoise = OpenGLGen.LoadTexture("Blue Noise RGB", "./Engine/Textures/BlueNoise.png", TextureFiltering.Point, false);

        // The fixed seed gives the same sample kernel on every run.
        var random = new Random(32566543);
            
        float lerp(float min, float max, float a) => min + (a * (max - min));
            
        for (int i = 0; i < _ssaoSamples.Length; ++i)
        {
            _ssaoSamples[i] = new Vector3(
                random.Next() * 2 - 1,
                random.Next() * 2 - 1, 
                              random.Next());
            
            _ssaoSamples[i].Normalize();
            
            // Samples are scaled by index so more of them sit near the origin: i/32 is squared and
            // fed into a 0.1 to 1 lerp, so i = 16 gives 0.5, then 0.25, then 0.1 + 0.25 × 0.9 =
            // 0.325.
            float scale = (float)i / _ssaoSamples.Length; 
            scale = lerp(0.1f, 1.0f, scale * scale);
            _ssaoSamples[i] *= scale;
        }
        
        // The kernel is sent only here; each frame only sets kernelSize from the same array
        // length, so refilling the array later also needs this call again.
        _lightingPassShader.SetVector("samples", _ssaoSamples, _ssaoSamples.Length);
        
        // Quad spanning clip space from -1 to 1 with UVs 0 to 1, drawn as triangles 0-1-2 and
        // 2-3-0 so the lighting shader covers the whole screen.
        _fullScreenQuad = OpenGLGen.UploadMesh([
            new Vertex(new Vector3(1f, 1f, 0f), new Vector2(1f, 1f)),
            new Vertex(new Vector3(-1f, 1f, 0f), new Vector2(0f, 1f)),
            new Vertex(new Vector3(-1f, -1f, 0f), new Vector2(0f, 0f)),
            new Vertex(new Vector3(1f, -1f, 0f), new Vector2(1f, 0f))
        ], Vertex.Attributes, [0,1,2,2,3,0], _lightingPassShader);
            

        _skyboxMaterial = new Material("Skybox", new Shader("./Engine/Shaders/Skybox/skybox.vert", "./Engine/Shaders/Skybox/skybox.frag", true));

        // Cube of 24 vertices, four per face, so faces share no vertices and each face's two
        // triangles index from a multiple of four.
        _skyboxMesh = OpenGLGen.UploadMesh([
            //1
            new SkyboxVertex(new Vector3(-1,1,1)),
            new SkyboxVertex(new Vector3(1,1,1)),
            new SkyboxVertex(new Vector3(1,-1,1)),
            new SkyboxVertex(new Vector3(-1,-1,1)),
            
            //2
            new SkyboxVertex(new Vector3(1,1,-1)), 
            new SkyboxVertex(new Vector3(-1,1,-1)),
            new SkyboxVertex(new Vector3(-1,-1,-1)),
            new SkyboxVertex(new Vector3(1,-1,-1)),

            //3
            new SkyboxVertex(new Vector3(-1,1,-1)),
            new SkyboxVertex(new Vector3(-1,1,1)),
            new SkyboxVertex(new Vector3(-1,-1,1)),
            new SkyboxVertex(new Vector3(-1,-1,-1)),
            
            //4
            new SkyboxVertex(new Vector3(1,1,1)),
            new SkyboxVertex(new Vector3(1,1,-1)),
            new SkyboxVertex(new Vector3(1,-1,-1)),
            new SkyboxVertex(new Vector3(1,-1,1)),
            
            //5
            new SkyboxVertex(new Vector3(-1,1,-1)),
            new SkyboxVertex(new Vector3(1,1,-1)),
            new SkyboxVertex(new Vector3(1,1,1)),
            new SkyboxVertex(new Vector3(-1,1,1)),
            
            //6
            new SkyboxVertex(new Vector3(1,-1,-1)),
            new SkyboxVertex(new Vector3(-1,-1,-1)),
            new SkyboxVertex(new Vector3(-1,-1,1)),
            new SkyboxVertex(new Vector3(1,-1,1))
        ], SkyboxVertex.Attributes, [
            //1
            0,1,2,
            2,3,0,
            
            //2
            4,5,6,
            6,7,4,
            
            //3
            8,9,10,
            10,11,8,
            
            //4
            12,13,14,
            14,15,12,
            
            //5
            16,17,18,
            18,19,16,
            
            //6
            20,21,22,
            22,23,20
            
        ], _skyboxMaterial.Shader);
    }

    /// <summary>
    /// ForwardRendering_RenderAll briefly sets this camera's position to zero, so nothing else may
    /// read it during that call.
    /// </summary>
    public static Camera GlobalCamera;

    /// <summary>
    /// Set by the constructor; while it is null Queue does nothing.
    /// </summary>
    internal static Renderer? Instance;

    public static Shader StandardShader { get; private set; }

    private Vector2i _screenSize = Vector2i.Zero;

    /// <summary>
    /// Material to mesh to the model matrices queued this frame, so each material is bound once and
    /// each mesh's VAO once per material; Render clears both bins after drawing.
    /// </summary>
    private readonly Dictionary<Material, Dictionary<Mesh, List<Matrix4>>> _forwardRenderBin = new();
    private readonly Dictionary<Material, Dictionary<Mesh, List<Matrix4>>> _deferredRenderBin = new();

    /// <summary>
    /// 32 offsets filled in the constructor and sent to the lighting shader as "samples".
    /// </summary>
    private readonly Vector3[] _ssaoSamples = new Vector3[32];
    private Shader _lightingPassShader;
    private Mesh _fullScreenQuad;
    private Texture _blueNoise;
    private Material _skyboxMaterial;
    private Mesh _skyboxMesh;
    /// <summary>
    /// Sum of frame deltas; drives the day cycle only while World.Instance is null.
    /// </summary>
    private double _time;

    internal void Resize(Vector2i size)
    {
        // Later passes read the stored size; the G-buffer is rebuilt only if it already exists,
        // otherwise its first build uses this size.
        _screenSize = size;
        GL.Viewport(0, 0, size.X, size.Y);

        if (_gBuffer != null) OpenGLGen.RecreateGBuffer(_gBuffer, size);
    }

    private Quaternion GetSunRotation()
    {
        // Reverses the day fraction and turns it one full circle about the first axis, offset by
        // half a turn: t = 0 gives 180°, t = 0.25 gives 90°, t = 0.5 gives 0°; the second angle
        // holds a fixed 162.5°.
        float timeZeroLinear = 1 - GetTimeOfDay();

        return Quaternion.FromEulerAngles(
            MathHelper.DegreesToRadians(timeZeroLinear * 360 - 180),
            MathHelper.DegreesToRadians(162.5f), 
            0);
    }

    /// <summary>
    /// Fraction of a 1200-unit day, from world time when a world exists: 1500 gives 1.25 % 1 =
    /// 0.25.
    /// </summary>
    private float GetTimeOfDay() => (float)((World.Instance == null ? _time : World.Instance.WorldTime) / 1200d % 1d);

    internal void Render(double timeDelta)
    {
        // _time grows before Time.SetTime, so the frame sees a total that includes this delta.
        _time += timeDelta;
        
        Time.SetTime(timeDelta, _time);
        
        // The world renders only when Ready and before the pipeline, so anything it queues is
        // drawn this frame.
        if (World.Instance is { Ready: true }) World.Instance.Render(timeDelta);

        RunRenderPipeline();

        //Clear array
        _deferredRenderBin.Clear();
        // Objects must be queued again every frame; anything queued after this point waits for the
        // next frame's pipeline.
        _forwardRenderBin.Clear();

        UIManager.Render(_screenSize, timeDelta);
        DebugUI.GenerateDebugUI();
    }

    /// <summary>
    /// Creates missing bin levels as needed; queuing the same mesh twice draws it twice, and keys
    /// match by the Dictionary's default equality for Material and Mesh. Requests made before the
    /// renderer exists are dropped.
    /// </summary>
    public static void Queue(RenderInfo info)
    {
        if (Instance == null) return;

        var renderType = info.Material.Shader.UsesForwardRendering ? Instance._forwardRenderBin : Instance._deferredRenderBin;

        if (renderType.TryGetValue(info.Material, out var meshList))
        {
            if (meshList.TryGetValue(info.Mesh, out var matrixList)) matrixList.Add(info.ModelMatrix);
            else meshList.Add(info.Mesh, [info.ModelMatrix]);
        }

        else renderType.Add(info.Material, new Dictionary<Mesh, List<Matrix4>> { { info.Mesh, [info.ModelMatrix] } });
    }

    private void RunRenderPipeline()
    {
        GL.ClearColor(0f, 0f, 0f, 1.0f);

        // Order matters: lighting reads the G-buffer built just before it, and forward objects and
        // the sky are drawn over the lit result with depth testing still on from this pass.
        DeferredRendering_BuildGBuffer();

        DeferredRendering_LightingAndCopy();

        ForwardRendering_RenderAll();
    }

    private GBufferInfo? _gBuffer;
    private ShadowBufferInfo? _shadowBuffer;

    private void DeferredRendering_BuildGBuffer()
    {
        // Created on first use at the current screen size; Resize keeps it in step after that.
        _gBuffer ??= OpenGLGen.GenGBuffer(_screenSize);

        GL.BindFramebuffer(FramebufferTarget.Framebuffer, _gBuffer.FBO);
        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        GL.Enable(EnableCap.DepthTest);

        // Deferred objects write surface data into the G-buffer attachments instead of the screen.
        RenderScene(GlobalCamera, _screenSize, _deferredRenderBin);

        GL.BindVertexArray(0);
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
    }

    private void DeferredRendering_LightingAndCopy()
    {
        // Without a G-buffer the frame skips shadows and lighting entirely.
        if (_gBuffer == null)
        {
            Console.WriteLine("Can't handle lighting and deferred transfer, GBuffer is missing!");
            return;
        }
        
        const int shadowMapSize = 4096;
        
        _shadowBuffer ??= OpenGLGen.GenShadowMap(shadowMapSize);

        // The buffer is rebuilt whenever its size differs from the constant.
        if (_shadowBuffer.Size != shadowMapSize) OpenGLGen.RecreateShadowBuffer(_shadowBuffer, shadowMapSize);

        // Polygon offset (factor, units) and the half-width of the shadow area are tuned per
        // shadow map size; at 4096 this gives an offset of (1.4, 6000) and a half-width of 60.
        Vector2 shadowPolygonOffset = new Vector2(1.5f, 8000f);
        float orthoSize = 60f;

        if (_shadowBuffer.Size == 1024) {
            shadowPolygonOffset = new Vector2(1.6f, 8000f);
            orthoSize = 30f;
        } else if (_shadowBuffer.Size == 4096) {
            shadowPolygonOffset = new Vector2(1.4f, 6000f);
        } else if (_shadowBuffer.Size >= 8192) {
            shadowPolygonOffset = new Vector2(1.4f, 6000f);
            orthoSize = 80f;
        }
        
        bool usePixelShadows = false;
        int pixelShadowScale = 32;

        // Built from ±orthoSize bounds with near and far planes at ±orthoSize, so only geometry
        // within that range around the camera casts shadows.
        Camera shadowCamera =
            new(new Vector4(-orthoSize, orthoSize, -orthoSize, orthoSize), -orthoSize, orthoSize);
        
        // A camera turns the world by its rotation, so the inverse sun rotation makes it look along
        // -lightDir, from the sun the lighting and the sky use.
        shadowCamera.Rotation = Quaternion.FromEulerAngles(0, 0, 180) * GetSunRotation().Inverted();
        // Centred on the player camera so the shadowed region follows the view.
        shadowCamera.Position = new Vector3(GlobalCamera.Position.X, GlobalCamera.Position.Y, GlobalCamera.Position.Z);
        
        // The viewport must match the square shadow map for this pass and is set back to the
        // screen size afterwards.
        GL.Viewport(0, 0, _shadowBuffer.Size, _shadowBuffer.Size);
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, _shadowBuffer.FBO);
        GL.Clear(ClearBufferMask.DepthBufferBit);
        // Filled polygons get their depth pushed back during this pass only, to limit
        // self-shadowing; the offset and the enable flag are reset right after so later passes are
        // unaffected.
        GL.PolygonOffset(shadowPolygonOffset.X, shadowPolygonOffset.Y);
        GL.Enable(EnableCap.PolygonOffsetFill);
        
        // The same deferred bin is drawn again from the sun's view, and only depth is cleared and
        // kept.
        RenderScene(shadowCamera, Vector2i.One * _shadowBuffer.Size, _deferredRenderBin);
        
        GL.Disable(EnableCap.PolygonOffsetFill);
        GL.PolygonOffset(0, 0);
        
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        
        GL.Viewport(0, 0, _screenSize.X, _screenSize.Y);
        // Clears the default framebuffer before the full-screen quad writes the lit image.
        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        
        _lightingPassShader.Use();

        _lightingPassShader.ModifyTexture("noiseTexture", _blueNoise.TextureId, TextureTarget.Texture2D);
        _lightingPassShader.SetInt("kernelSize", _ssaoSamples.Length);
        _lightingPassShader.SetFloat("radius", 0.5f);
        
        _lightingPassShader.SetProjectionMatrix(GlobalCamera.GenerateProjectionMatrix(_screenSize));
        _lightingPassShader.SetViewMatrix(GlobalCamera.GenerateViewMatrix());
        _lightingPassShader.SetViewProjectionMatrix(GlobalCamera.GenerateViewProjectionMatrix(_screenSize));

        _lightingPassShader.ModifyTexture("gNormal", _gBuffer.Normals, TextureTarget.Texture2D);
        _lightingPassShader.ModifyTexture("gAlbedo", _gBuffer.Albedos, TextureTarget.Texture2D);
        _lightingPassShader.ModifyTexture("gOcclusionRoughnessMetallic", _gBuffer.OcclusionRoughnessMetallic, TextureTarget.Texture2D);
        _lightingPassShader.ModifyTexture("gPosition", _gBuffer.Positions, TextureTarget.Texture2D);
        _lightingPassShader.ModifyTexture("depthBuffer", _gBuffer.Depth, TextureTarget.Texture2D);
        _lightingPassShader.SetMatrix("projMatrixInv", GlobalCamera.GenerateProjectionMatrix(_screenSize).Inverted());
        _lightingPassShader.SetMatrix("viewMatrixInv", GlobalCamera.GenerateViewMatrix().Inverted());
        
        // Uses the same camera and size as the shadow pass, so lookups into shadowMap line up with
        // what was rendered there.
        _lightingPassShader.SetMatrix("shadowMatrix", shadowCamera.GenerateViewProjectionMatrix(Vector2i.One * _shadowBuffer.Size));

        _lightingPassShader.ModifyTexture("shadowMap", _shadowBuffer.Depth, TextureTarget.Texture2D);

        // Pixel shadow
        _lightingPassShader.SetInt("usePixelShadows", usePixelShadows ? 1 : 0);
        _lightingPassShader.SetInt("pixelShadowScale", pixelShadowScale);
        var pixelShadowMatrix = GlobalCamera.GeneratePixelShadowMatrix(pixelShadowScale);
        _lightingPassShader.SetMatrix("pixelShadowTransformation", pixelShadowMatrix);
        _lightingPassShader.SetMatrix("inversePixelShadowTransformation", pixelShadowMatrix.Inverted());
        _lightingPassShader.SetVector("viewPos", GlobalCamera.Position);
        
        // Only the first half of the cycle walks the gradients, stretched to 0 to 1; the second
        // half always samples position 0. For example, t = 0.25 gives 0.5, which falls in the
        // white part of the sun gradient.
        var timeAdjusted = GetTimeOfDay() <= 0.5f ? GetTimeOfDay() * 2 : 0;

        // Keys are (color, position) in ascending order; alpha scales brightness, so the sun fades
        // to 0 at both ends and is full white from 0.35 to 0.65.
        var sunGradient = new (Color4, float)[]
        {
            (new Color4(1, 0.27f, 0f, 0.0f), 0f),
            (new Color4(1, 0.27f, 0.05f, 0.75f), 0.125f),
            (new Color4(0.94f, 0.97f, 1f, 1f), 0.2f),
            (Color4.White, 0.35f),
            (Color4.White, 0.65f),
            (new Color4(0.94f, 0.97f, 1f, 1f), 0.8f),
            (new Color4(1, 0.27f, 0.05f, 0.75f), 0.875f),
            (new Color4(1, 0.27f, 0f, 0.0f), 1)
        };

        // An alpha of 2 at the ends doubles the ambient color, so position 0 gives (0.4, 0.5,
        // 0.8).
        var ambientGradient = new (Color4, float)[]
        {
            (new Color4(0.2f, 0.25f, 0.40f, 2), 0),
            (new Color4(0.6f, 0.4f, 0.45f, 1), 0.15f),
            (new Color4(0.8f, 0.8f, 0.9f, 1), 0.35f),
            (new Color4(0.8f, 0.8f, 0.9f, 1), 0.65f),
            (new Color4(0.6f, 0.4f, 0.45f, 1f), 0.85f),
            (new Color4(0.4f, 0.2f, 0.25f, 2), 1)
        };

        var sunColor = GetSunGradient(timeAdjusted, sunGradient);
        var skyColor = GetSunGradient(timeAdjusted, ambientGradient);

        _lightingPassShader.SetColorRGB("lightColor", sunColor);
        // The light direction and the shadow camera both come from GetSunRotation, so lighting and
        // shadows agree.
        _lightingPassShader.SetVector("lightDir", GetSunRotation() * Vector3.UnitZ);

        var ambientIntensity = 0.2f;
        _lightingPassShader.SetColorRGB("ambientColor", skyColor);
        _lightingPassShader.SetFloat("ambientIntensity", ambientIntensity);
        
        // Skybox colors are set here but drawn later in the forward pass; the zenith is the
        // per-channel product of the sky and sun colors.
        _skyboxMaterial.Shader.SetColorRGB("_GroundColor", skyColor);
        _skyboxMaterial.Shader.SetColorRGB("_SkyHorizonColor", sunColor);
        _skyboxMaterial.Shader.SetColorRGB("_SkyZenithColor", new Color4(skyColor.R * sunColor.R, skyColor.G * sunColor.G, skyColor.B * sunColor.B, skyColor.A * sunColor.A));
        _skyboxMaterial.Shader.SetFloat("_SunFocus", 500);
        _skyboxMaterial.Shader.SetFloat("_SunIntensity", 10f);

        // Culling stays on through the forward objects and is turned off when that RenderScene
        // returns, so the skybox is drawn without culling.
        GL.Enable(EnableCap.CullFace);
        GL.CullFace(CullFaceMode.Back);

        GL.BindVertexArray(_fullScreenQuad.VAO);
        GL.DrawElements(PrimitiveType.Triangles, _fullScreenQuad.Indicies, DrawElementsType.UnsignedInt, 0);
        GL.BindVertexArray(0);
        
        // The debug view gets the ambient color already multiplied by ambientIntensity, while the
        // shader gets the two separately.
        DebugUI.SetLightingDebug(new LightingDebugData()
        {
            GBuffer = _gBuffer,
            ShadowBuffer = _shadowBuffer,
            DayNightCycle = GetTimeOfDay(),
            SunColor = new System.Numerics.Vector3(sunColor.R, sunColor.G, sunColor.B),
            AmbientColor = new System.Numerics.Vector3(skyColor.R * ambientIntensity, skyColor.G * ambientIntensity, skyColor.B * ambientIntensity)
        });
    }
        
    /// <summary>
    /// Takes the first key pair whose upper position is at or above value, maps value linearly to 0
    /// to 1 between them, blends RGB and alpha, and multiplies RGB by that alpha, with result alpha
    /// 1. A value past the last key returns black. For example, 0.0625 between sun keys 0 and 0.125
    /// gives scale 0.5, alpha 0.375 and RGB (0.375, 0.10125, 0.009375).
    /// </summary>
    private static Color4 GetSunGradient(float value, (Color4, float)[] gradientEntries)
    {
        var result = Color4.Black;

        float Map(float t, float x1, float x2, float y1, float y2)
        {
            var m = (y2 - y1) / (x2 - x1);
            var b = y1 - (m * x1);
            return (m * t) + b;
        }

        for (int i = 0; i < gradientEntries.Length - 1; i++)
        {
            var before = gradientEntries[i];
            var after = gradientEntries[i + 1];

            if (after.Item2 < value) continue;

            var scale = Map(value, before.Item2, after.Item2, 0, 1);

            result = new Color4();
            var mult = MathHelper.Lerp(before.Item1.A, after.Item1.A, scale);
            result.R = MathHelper.Lerp(before.Item1.R, after.Item1.R, scale) * mult;
            result.G = MathHelper.Lerp(before.Item1.G, after.Item1.G, scale) * mult;
            result.B = MathHelper.Lerp(before.Item1.B, after.Item1.B, scale) * mult;
            result.A = 1;
            break;
        }

        return result;
    }

    /// <summary>
    /// Binds each material once with the camera matrices and each mesh's VAO once, then issues one
    /// draw per queued matrix. It leaves no program or VAO bound and face culling disabled, and the
    /// next pass inherits that state.
    /// </summary>
    private static void RenderScene(Camera camera, Vector2i screenSize, Dictionary<Material, Dictionary<Mesh, List<Matrix4>>> renderingBin)
    {
        var projection = camera.GenerateProjectionMatrix(screenSize);
        var vp = camera.GenerateViewProjectionMatrix(screenSize);
        var view = camera.GenerateViewMatrix();

        // Built from the global camera's position even when the shadow camera is passed, combined
        // with the given camera's rotation and then inverted.
        var tpos = Matrix4.CreateTranslation(GlobalCamera.Position)
                   * Matrix4.CreateFromQuaternion(camera.Rotation);
        tpos.Invert();

        foreach (var materialRow in renderingBin)
        {
            materialRow.Key.UseMaterial(vp, view, projection, tpos);

            foreach (var meshRow in materialRow.Value)
            {
                GL.BindVertexArray(meshRow.Key.VAO);

                for (var i = 0; i < meshRow.Value.Count; ++i)
                {
                    materialRow.Key.Shader.SetModelTransform(meshRow.Value[i]);
                    // The index count comes from the mesh, read as 32-bit indices from offset 0 of
                    // its element buffer.
                    GL.DrawElements(PrimitiveType.Triangles, meshRow.Key.Indicies,
                                    DrawElementsType.UnsignedInt, 0);
                }
            }
        }

        GL.UseProgram(0);
        GL.BindVertexArray(0);
        GL.Disable(EnableCap.CullFace);
    }

    private void ForwardRendering_RenderAll()
    {
        // Forward objects draw straight into the default framebuffer over the lit quad, with depth
        // testing still enabled.
        RenderScene(GlobalCamera, _screenSize, _forwardRenderBin);

        // Depth writes are off and Lequal lets fragments at the stored depth pass, so the sky
        // writes no depth; both settings are restored after the draw.
        GL.DepthMask(false);
        GL.DepthFunc(DepthFunction.Lequal);
        
        _skyboxMaterial.Shader.Use();
        // Position is zeroed so the view-projection has no camera translation and the sky stays
        // centred on the viewer, then restored because GlobalCamera is shared.
        var posH = GlobalCamera.Position;
        GlobalCamera.Position = Vector3.Zero;
        // The sky uses the negated Z axis, while lightDir uses +Z through the same rotation.
        _skyboxMaterial.Shader.SetVector("_SunDirection", GetSunRotation() *-Vector3.UnitZ);
        _skyboxMaterial.Shader.SetViewProjectionMatrix(GlobalCamera.GenerateViewProjectionMatrix(_screenSize));
        GlobalCamera.Position = posH;
        
        GL.BindVertexArray(_skyboxMesh.VAO);
        GL.DrawElements(PrimitiveType.Triangles, _skyboxMesh.Indicies, DrawElementsType.UnsignedInt, 0);
        
        GL.DepthMask(true);
        GL.DepthFunc(DepthFunction.Less);
        GL.BindVertexArray(0);
    }
}

/// <summary>
/// One draw request, passed by value to Renderer.Queue.
/// </summary>
public readonly struct RenderInfo(Mesh mesh, Material material, Matrix4 matrix)
{
    public readonly Mesh Mesh = mesh;
    public readonly Material Material = material;
    public readonly Matrix4 ModelMatrix = matrix;

    /// <summary>
    /// Keeps the mesh and material but uses a new transform, for drawing the same object somewhere
    /// else.
    /// </summary>
    public RenderInfo CopyWithNewMatrix(Matrix4 matrix) => new(Mesh, Material, matrix);
}
