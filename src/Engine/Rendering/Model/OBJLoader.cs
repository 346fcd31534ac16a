using System.Globalization;
using OpenTK.Mathematics;

namespace VoxelGame.Engine.Rendering.Model;

[Obsolete("OBJ file loading is deprecated and will be removed in the future. Please use GLTF models!")]
public static class OBJLoader
{
    [Obsolete("OBJ file loading is deprecated and will be removed in the future. Please use GLTF models!")]
    public static (Vertex[], uint[]) LoadObjModel(string filePath)
    {
        StreamReader reader;
        if (File.Exists(filePath))
        {
            reader = new StreamReader(filePath);
            Console.WriteLine("Loading OBJ model: " + filePath);
        }
        else
        {
            throw new Exception("Model file with name " + filePath + " doesn't exist!");
        }

        List<Vector3> verticesList = [];
        List<Vector3> normalsList = [];
        List<Vector2> texCoordsList = [];

        string? line = reader.ReadLine();

        // Only lines before the first face line are read as data; a "v", "vn" or "vt" line after a
        // face is parsed as a face instead.
        while (line != null && (line.Length == 0 || line[0] != 'f'))
        {
            // A single space is the only separator; doubled spaces or tabs shift the fields and
            // break the parse.
            string[] splitLine = line.Split(' ');
            switch (splitLine[0])
            {
                case "v":
                    verticesList.Add(new Vector3(float.Parse(splitLine[1], CultureInfo.InvariantCulture), float.Parse(splitLine[2], CultureInfo.InvariantCulture), float.Parse(splitLine[3], CultureInfo.InvariantCulture)));
                    break;
                case "vn":
                    normalsList.Add(new Vector3(float.Parse(splitLine[1], CultureInfo.InvariantCulture), float.Parse(splitLine[2], CultureInfo.InvariantCulture), float.Parse(splitLine[3], CultureInfo.InvariantCulture)));
                    break;
                case "vt":
                    texCoordsList.Add(new Vector2(float.Parse(splitLine[1], CultureInfo.InvariantCulture), float.Parse(splitLine[2], CultureInfo.InvariantCulture)));
                    break;
            }
            
            line = reader.ReadLine();
        }
        
        Vector3[] vertices = verticesList.ToArray();
        Vector3[] normals = normalsList.ToArray();
        Vector2[] texCoords = texCoordsList.ToArray();
        
        Queue<uint> indices = new Queue<uint>();
        // Normals and texture coordinates are stored per position index, so each position keeps
        // only one of each.
        Vector3[] finalNorms = new Vector3[vertices.Length];
        Vector2[] finalTexCoords = new Vector2[vertices.Length];

        while (line != null)
        {
            string[] splitLine = line.Split(' ');

            // Each face must be a triangle written as "pos/tex/norm"; a missing slash part or a
            // fourth corner throws or is dropped.
            string[] point1 = splitLine[1].Split('/');
            string[] point2 = splitLine[2].Split('/');
            string[] point3 = splitLine[3].Split('/');

            // OBJ indices are 1-based, hence the subtraction; e.g. "f 3/1/2" stores position 2,
            // texture 0, normal 1. Negative relative indices fail.
            ProcessVertex(int.Parse(point1[0], CultureInfo.InvariantCulture) - 1, int.Parse(point1[1], CultureInfo.InvariantCulture) - 1, int.Parse(point1[2], CultureInfo.InvariantCulture) - 1, ref indices, ref finalTexCoords, ref finalNorms, ref texCoords, ref normals);
            ProcessVertex(int.Parse(point2[0], CultureInfo.InvariantCulture) - 1, int.Parse(point2[1], CultureInfo.InvariantCulture) - 1, int.Parse(point2[2], CultureInfo.InvariantCulture) - 1, ref indices, ref finalTexCoords, ref finalNorms, ref texCoords, ref normals);
            ProcessVertex(int.Parse(point3[0], CultureInfo.InvariantCulture) - 1, int.Parse(point3[1], CultureInfo.InvariantCulture) - 1, int.Parse(point3[2], CultureInfo.InvariantCulture) - 1, ref indices, ref finalTexCoords, ref finalNorms, ref texCoords, ref normals);

            line = reader.ReadLine();
        }

        // The reader is disposed only on success; a parse exception leaves it open.
        reader.Dispose();

        Vertex[] verticesOut = new Vertex[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            verticesOut[i] = new Vertex(vertices[i], finalTexCoords[i], finalNorms[i]);
        }
        return (verticesOut, indices.ToArray());
    }

    /// <summary>
    /// The emitted index is the position index itself, so the output vertex array is exactly the
    /// position list in file order.
    /// </summary>
    private static void ProcessVertex(int posID, int texID, int normID, ref Queue<uint> indices, ref Vector2[] finalTexCoords, ref Vector3[] finalNorms, ref Vector2[] texCoords, ref Vector3[] norms)
    {
        indices.Enqueue((uint)posID);
        // If faces reuse a position with a different normal or texture coordinate, the last face
        // read wins; the earlier pairing is overwritten.
        finalNorms[posID] = norms[normID];
        finalTexCoords[posID] = texCoords[texID];
    }
}
