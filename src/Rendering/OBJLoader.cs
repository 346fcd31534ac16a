using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Mathematics;

namespace VoxelGame.Rendering
{
    public static class OBJLoader
    {

        public static (RenderEngine.Vertex[], uint[]) LoadObjModel(string fileName)
        {
            if (!File.Exists("./Models/" + fileName))
            {
                throw new Exception("Model file with name " + fileName + " doesn't exist!");
            }

            using StreamReader reader = new StreamReader("./Models/" + fileName);

            Console.WriteLine("Loading OBJ model: " + fileName);

            Vector3[] vertexPositions;
            Vector2[] texCoords;

            string line = reader.ReadLine();

            // Read position and texture coordinates

            List<Vector3> positionVectors = new List<Vector3>();
            List<Vector2> textureVectors = new List<Vector2>();

            // Positions and texture coordinates must all come before the first face line; any "v"
            // or "vt" after a line starting with 'f' is then skipped. Empty lines are skipped too.
            while (line != null && (line.Length == 0 || line[0] != 'f'))
            {
                string[] subStrings = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                switch (subStrings.FirstOrDefault())
                {
                    case "v":

                        Vector3 v = new Vector3(float.Parse(subStrings[1], CultureInfo.InvariantCulture), float.Parse(subStrings[2], CultureInfo.InvariantCulture), float.Parse(subStrings[3], CultureInfo.InvariantCulture));

                        positionVectors.Add(v);

                        break;

                    case "vt":

                        Vector2 vt = new Vector2(float.Parse(subStrings[1], CultureInfo.InvariantCulture), float.Parse(subStrings[2], CultureInfo.InvariantCulture));

                        textureVectors.Add(vt);

                        break;
                }

                line = reader.ReadLine();
            }

            vertexPositions = positionVectors.ToArray();
            texCoords = textureVectors.ToArray();

            Queue<uint> indices = new Queue<uint>();

            // One vertex per distinct position and texture coordinate pair, so a position reused by
            // faces with different UVs keeps each of them.
            List<RenderEngine.Vertex> vertices = new List<RenderEngine.Vertex>();
            Dictionary<(int, int), uint> vertexIndices = new Dictionary<(int, int), uint>();

            // Load the rest and proccess it

            while (line != null)
            {
                string[] subStrings = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                // Lines other than faces (materials, groups, smoothing, blank lines) are skipped.
                if (subStrings.FirstOrDefault() != "f")
                {
                    line = reader.ReadLine();
                    continue;
                }

                // Faces must be triangles written as "v/vt" or "v/vt/vn"; a face without a texture
                // index throws on vertex1[1], and any fourth corner is ignored.
                string[] vertex1 = subStrings[1].Split('/');
                string[] vertex2 = subStrings[2].Split('/');
                string[] vertex3 = subStrings[3].Split('/');

                // OBJ indices are 1-based, so a face "f 1/1 2/2 3/3" yields indices 0, 1, 2.
                ProcessVertex(int.Parse(vertex1[0], CultureInfo.InvariantCulture) - 1, int.Parse(vertex1[1], CultureInfo.InvariantCulture) - 1, ref indices, ref vertices, ref vertexIndices, ref vertexPositions, ref texCoords);
                ProcessVertex(int.Parse(vertex2[0], CultureInfo.InvariantCulture) - 1, int.Parse(vertex2[1], CultureInfo.InvariantCulture) - 1, ref indices, ref vertices, ref vertexIndices, ref vertexPositions, ref texCoords);
                ProcessVertex(int.Parse(vertex3[0], CultureInfo.InvariantCulture) - 1, int.Parse(vertex3[1], CultureInfo.InvariantCulture) - 1, ref indices, ref vertices, ref vertexIndices, ref vertexPositions, ref texCoords);

                line = reader.ReadLine();
            }

            return (vertices.ToArray(), indices.ToArray());
        }

        #region Private Functions 

        /// <summary>
        /// The index is that of the vertex made for this position and UV pair; the first use of a
        /// pair appends it.
        /// </summary>
        private static void ProcessVertex(int posID, int texID, ref Queue<uint> indices, ref List<RenderEngine.Vertex> vertices, ref Dictionary<(int, int), uint> vertexIndices, ref Vector3[] vertexPositions, ref Vector2[] texCoords)
        {
            if (!vertexIndices.TryGetValue((posID, texID), out uint index))
            {
                index = (uint)vertices.Count;
                vertexIndices.Add((posID, texID), index);
                vertices.Add(new RenderEngine.Vertex(vertexPositions[posID], texCoords[texID]));
            }
            indices.Enqueue(index);
        }
        #endregion
    }
}
