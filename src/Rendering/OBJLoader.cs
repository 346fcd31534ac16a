using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using OpenTK.Mathematics;

namespace VoxelGame.Rendering
{
    public static class OBJLoader
    {

        public static (RenderEngine.Vertex[], uint[]) LoadObjModel(string fileName)
        {
            StreamReader reader;

            if (File.Exists("./Models/" + fileName))
            {
                reader = new StreamReader("./Models/" + fileName);

                Console.WriteLine("Loading OBJ model: " + fileName);
            }
            else
            {
                throw new Exception("Model file with name " + fileName + " doesn't exist!");
            }

            Vector3[] vertexPositions;
            Vector2[] texCoords;

            string line = reader.ReadLine();

            // Read position and texture coordinates

            List<Vector3> positionVectors = new List<Vector3>();
            List<Vector2> textureVectors = new List<Vector2>();

            // Positions and texture coordinates must all come before the first face line; any "v"
            // or "vt" after a line starting with 'f' is then read as a face. An empty line makes
            // line[0] throw.
            while (line != null && line[0] != 'f')
            {
                string[] subStrings = line.Split(' ');

                switch (subStrings[0])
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

            // One texture coordinate per position: a position reused by faces with different UVs
            // keeps only the last one written, so seams need duplicated positions in the file.
            Vector2[] finalTexCoords = new Vector2[vertexPositions.Length];

            // Load the rest and proccess it

            while (line != null)
            {
                string[] subStrings = line.Split(' ');
                // Faces must be triangles written as "v/vt" or "v/vt/vn"; a face without a texture
                // index throws on vertex1[1], and any fourth corner is ignored.
                string[] vertex1 = subStrings[1].Split('/');
                string[] vertex2 = subStrings[2].Split('/');
                string[] vertex3 = subStrings[3].Split('/');

                // OBJ indices are 1-based, so a face "f 1/1 2/2 3/3" yields indices 0, 1, 2.
                ProcessVertex(int.Parse(vertex1[0], CultureInfo.InvariantCulture) - 1, int.Parse(vertex1[1], CultureInfo.InvariantCulture) - 1, ref indices, ref finalTexCoords, ref texCoords);
                ProcessVertex(int.Parse(vertex2[0], CultureInfo.InvariantCulture) - 1, int.Parse(vertex2[1], CultureInfo.InvariantCulture) - 1, ref indices, ref finalTexCoords, ref texCoords);
                ProcessVertex(int.Parse(vertex3[0], CultureInfo.InvariantCulture) - 1, int.Parse(vertex3[1], CultureInfo.InvariantCulture) - 1, ref indices, ref finalTexCoords, ref texCoords);

                line = reader.ReadLine();
            }

            reader.Dispose();

            RenderEngine.Vertex[] vertices = new RenderEngine.Vertex[vertexPositions.Length];

            for (int i = 0; i < vertexPositions.Length; i++)
            {
                vertices[i] = new RenderEngine.Vertex(vertexPositions[i], finalTexCoords[i]);
            }

            return (vertices, indices.ToArray());
        }

        #region Private Functions 

        /// <summary>
        /// The index stays the position index, so vertices are never duplicated; the UV is stored
        /// against that position.
        /// </summary>
        private static void ProcessVertex(int posID, int texID, ref Queue<uint> indices, ref Vector2[] finalTexCoords, ref Vector2[] texCoords)
        {
            indices.Enqueue((uint)posID);
            finalTexCoords[posID] = texCoords[texID];
        }
        #endregion
    }
}
