/*
 * Loads a glyph atlas texture and a text mapping file, and maps each character to the UV corners
 * of its grid tile. Line one of the mapping file gives the tile counts in X and Y, line two the
 * spacing, and line three the characters in tile order, row by row. Lookups of unmapped characters
 * fall back to the space glyph.
 */
using OpenTK.Mathematics;
using System;
using System.Collections.Generic;
using System.IO;
using VoxelGame.Engine.Rendering;

namespace VoxelGame.Engine.UI
{
    public class Font
    {
        public int SpacingX { get; private set; }
        public int SpacingY { get; private set; }
        public Texture Texture { get; private set; }
        public string FontName { get; private set; }
        public static Font DefaultFont { get; private set; }

        static Font()
        {
            // Runs on first use of Font, reading paths relative to the working directory; if
            // loading fails, the type cannot be used.
            DefaultFont = new Font("Default Pixel Font", "./Engine/Fonts/monospaceFont.png", "./Engine/Fonts/monospaceFont.txt");
        }

        Dictionary<char, (Vector2, Vector2)> _charToUv = new();
        
        public Font(string name, string imagePath, string mappingPath)
        {
            FontName = name;
            Texture = OpenGLGen.LoadTexture(name, imagePath, TextureFiltering.Point, false);

            var mappingFileContent = File.ReadAllLines(mappingPath);
            var texSize = mappingFileContent[0].Split(' ');
            var spacingSize = mappingFileContent[1].Split(' ');
            var tilesX = int.Parse(texSize[0]);
            var tilesY = int.Parse(texSize[1]);
            SpacingX = int.Parse(spacingSize[0]);
            SpacingY = int.Parse(spacingSize[1]);
            var currentX = 0;
            var currentY = 0;
            // Tiles fill left to right, then wrap to the next row: with a 16x16 grid, i = 16 lands
            // on tile (0, 1), giving uv0 (0, 0.0625) and uv1 (0.0625, 0.125).
            for (int i = 0; i < mappingFileContent[2].Length; i++) 
            {
                var uv0 = new Vector2((float)currentX / (float)tilesX, (float)currentY / (float)tilesY);
                var uv1 = new Vector2((float)(currentX + 1) / (float)tilesX, (float)(currentY + 1) / (float)tilesY);
                
                // A character listed twice in the mapping line makes Add throw.
                _charToUv.Add(mappingFileContent[2][i], (uv0, uv1));
                currentX++;

                if (currentX >= tilesX)
                {
                    currentX = 0;
                    currentY++;
                }
            }
        }

        public (Vector2 uv0, Vector2 uv1) GetCharacterPosition(char character)
        {
            if (_charToUv.TryGetValue(character, out var _uvs))
            {
                return _uvs;
            }

            // Throws if the mapping line has no space character.
            return _charToUv[' '];
        }
    }
}
