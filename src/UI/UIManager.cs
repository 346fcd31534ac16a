/*
 * Collects the UI elements queued during a frame, draws them in one pass, then empties the queue,
 * so elements must be added again each frame. Initialize creates the shaders and uploads a quad
 * mesh for each one, and must run before Render. Render turns off depth testing and turns on alpha
 * blending for the UI. Afterwards it restores depth testing and leaves blending off.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using VoxelGame.Rendering;
using VoxelGame.Shaders;

namespace VoxelGame.UI
{
    
    public static class UIManager
    {
        
        private static List<UIElement> _uiElements = new List<UIElement>();

        private static bool IsInteractive = false;
        
        internal static Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        internal static Dictionary<string, OpenGLGen.MeshInfo> Meshes = new Dictionary<string, OpenGLGen.MeshInfo>();

        public static Vector2 ScreenSize { get; private set; }

        public struct UIVertex
        {
            public Vector2 Position;
            public Vector2 UV;

            public UIVertex(Vector2 position, Vector2 uv)
            {
                Position = position;
                UV = uv;
            }
        }

        /// <summary>
        /// The quad is centred on the origin, so an element's Position is its centre. The UV Y is
        /// flipped, giving the bottom vertices V 1.
        /// </summary>
        private static UIVertex[] _quadVertices = new UIVertex[]{
            new UIVertex(new Vector2(-0.5f, -0.5f), Vector2.UnitY),
            new UIVertex(new Vector2(-0.5f, 0.5f), Vector2.Zero),
            new UIVertex(new Vector2(0.5f, 0.5f), Vector2.UnitX),
            new UIVertex(new Vector2(0.5f, -0.5f), Vector2.One)
        };

        private static uint[] _quadIndicies = new uint[]{
            0, 1, 2, 2, 3, 0
        };

        /// <summary>
        /// Each vertex holds two floats of position and two of UV, 16 bytes in all, with the UV
        /// starting at byte 8.
        /// </summary>
        public static VertexAttributes QuadAttributes = new VertexAttributes(
            new VertexAttributes.Attribute("position", 2, VertexAttribPointerType.Float, false, 16, 0),
            new VertexAttributes.Attribute("uv", 2, VertexAttribPointerType.Float, false, 16, 8)
        );

        public static void Initialize()
        {
            Shaders.Add("Image", new Shader("./UI/image.vertex", "./UI/image.frag"));
            foreach(var pair in Shaders)
            {
                // Each shader gets its own upload of the same quad vertices and indices.
                Meshes[pair.Key] = OpenGLGen.UploadMesh(_quadVertices, QuadAttributes, _quadIndicies, pair.Value, BufferUsageHint.StaticDraw);
            }
        }

        public static void ChangeInteractive(bool interactive)
        {
            IsInteractive = interactive;
        }

        public static void AddUIElement(UIElement element)
        {
            _uiElements.Add(element);
        }

        public static void Render(Vector2 screenSize)
        {
            ScreenSize = screenSize;
            GL.Disable(EnableCap.DepthTest);
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
            GL.Enable(EnableCap.Blend);
            foreach (var ele in _uiElements)
            {
                // The element's Render chooses its shader. A null result skips the quad draw for
                // that element.
                var shader = ele.Render();
                if (shader != null)
                    ele.RenderQuad(shader, screenSize);
            }
            GL.BindVertexArray(0);
            _uiElements.Clear();
            TextElement.CleanupUnusedMeshes();

            GL.Disable(EnableCap.Blend);
            GL.Enable(EnableCap.DepthTest);
        }
    }
}
