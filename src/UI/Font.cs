/*
 * Loads a bitmap font texture and a text mapping file, and maps each character to the UV rectangle
 * of its cell in a uniform grid. The mapping's first line gives the grid size in cells, the second
 * gives the spacing values, and the third lists the characters in row order. A default font is
 * created when the type is first used.
 */
using VoxelGame.Rendering;
using OpenTK.Mathematics;

namespace VoxelGame.UI
{
    public class Font
    {
        public string FontName { get; private set; }

        public int SpacingX { get; private set; }
        public int SpacingY { get; private set; }
        public int TextureId { get; private set; }

        public static Font DefaultFont { get; private set; }

        static Font()
        {
            DefaultFont = new Font("Default Pixel Font", "./Textures/Fonts/monospaceFont.png", "./Textures/Fonts/monospaceFont.txt");
        }

        private Dictionary<char, (Vector2, Vector2)> _charToUv = new Dictionary<char, (Vector2, Vector2)>();

        public Font(string name, string imagePath, string mappingPath)
        {
            FontName = name;
            TextureId = OpenGLGen.LoadTexture(imagePath, OpenGLGen.TextureFiltering.Point, false);

            var mappingLines = File.ReadAllLines(mappingPath);

            string[] resolution = mappingLines[0].Split(' ');
            string[] spacingResolution = mappingLines[1].Split(' ');
            int width = int.Parse(resolution[0]);
            int height = int.Parse(resolution[1]);

            SpacingX = int.Parse(spacingResolution[0]);
            SpacingY = int.Parse(spacingResolution[1]);

            int currentX = 0;
            int currentY = 0;

            for (int i = 0; i < mappingLines[2].Length; i++)
            {
                Vector2 minUv = new Vector2((float)currentX / width, (float)currentY / height);
                Vector2 maxUv = new Vector2((float)(currentX + 1) / width, (float)(currentY + 1) / height);
                // Each character fills one grid cell. With width 16 and height 8, index 17 gives x
                // 1 and y 1, so its UVs run from (1/16, 1/8) to (2/16, 2/8). A character listed
                // twice makes Add throw.
                _charToUv.Add(mappingLines[2][i], (minUv, maxUv));

                currentX++;
                if (currentX >= width)
                {
                    currentX = 0;
                    currentY++;
                }
            }

        }

        public (Vector2 minUv, Vector2 maxUv) GetCharacterPosition(char character)
        {
            if (_charToUv.TryGetValue(character, out (Vector2, Vector2) uv))
            {
                return uv;
            }

            // If '*' is not in the mapping either, this indexer throws.
            return _charToUv['*']; // Returns error pixel if not found
        }
    }
}
