using System.Globalization;
using OpenTK.Mathematics;

namespace VoxelGame.Engine.Rendering.Model;

[Obsolete("OBJ file loading is deprecated and will be removed in the future. Please use GLTF models!")]
public static class OBJLoader
{
    [Obsolete("OBJ file loading is deprecated and will be removed in the future. Please use GLTF models!")]
    public static (Vertex[], uint[]) LoadObjModel(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new Exception("Model file with name " + filePath + " doesn't exist!");
        }

        using StreamReader reader = new StreamReader(filePath);
        Console.WriteLine("Loading OBJ model: " + filePath);

        List<Vector3> verticesList = [];
        List<Vector3> normalsList = [];
        List<Vector2> texCoordsList = [];

        string? line = reader.ReadLine();

        // Only lines before the first face line are read as data; a "v", "vn" or "vt" line after a
        // face is skipped.
        while (line != null && (line.Length == 0 || line[0] != 'f'))
        {
            // Spaces and tabs separate the fields, however many there are in a row.
            string[] splitLine = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
            switch (splitLine.FirstOrDefault())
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
        // Each distinct position/texture/normal triple becomes one output vertex, so faces that
        // share a position with different normals or texture coordinates keep their own.
        List<Vertex> finalVertices = [];
        Dictionary<(int, int, int), uint> vertexIndices = [];

        while (line != null)
        {
            string[] splitLine = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);

            // Material, smoothing, group and blank lines between the faces are skipped.
            if (splitLine.FirstOrDefault() != "f")
            {
                line = reader.ReadLine();
                continue;
            }

            // Each face must be a triangle written as "pos/tex/norm"; a missing slash part or a
            // fourth corner throws or is dropped.
            string[] point1 = splitLine[1].Split('/');
            string[] point2 = splitLine[2].Split('/');
            string[] point3 = splitLine[3].Split('/');

            // OBJ indices are 1-based, hence the subtraction; e.g. "f 3/1/2" stores position 2,
            // texture 0, normal 1. Negative relative indices fail.
            ProcessVertex(int.Parse(point1[0], CultureInfo.InvariantCulture) - 1, int.Parse(point1[1], CultureInfo.InvariantCulture) - 1, int.Parse(point1[2], CultureInfo.InvariantCulture) - 1, ref indices, ref finalVertices, ref vertexIndices, ref vertices, ref texCoords, ref normals);
            ProcessVertex(int.Parse(point2[0], CultureInfo.InvariantCulture) - 1, int.Parse(point2[1], CultureInfo.InvariantCulture) - 1, int.Parse(point2[2], CultureInfo.InvariantCulture) - 1, ref indices, ref finalVertices, ref vertexIndices, ref vertices, ref texCoords, ref normals);
            ProcessVertex(int.Parse(point3[0], CultureInfo.InvariantCulture) - 1, int.Parse(point3[1], CultureInfo.InvariantCulture) - 1, int.Parse(point3[2], CultureInfo.InvariantCulture) - 1, ref indices, ref finalVertices, ref vertexIndices, ref vertices, ref texCoords, ref normals);

            line = reader.ReadLine();
        }

        return (finalVertices.ToArray(), indices.ToArray());
    }

    /// <summary>
    /// The emitted index is that of the vertex made for this position, texture and normal triple;
    /// the first use of a triple appends it, so vertices come in order of first use.
    /// </summary>
    private static void ProcessVertex(int posID, int texID, int normID, ref Queue<uint> indices, ref List<Vertex> finalVertices, ref Dictionary<(int, int, int), uint> vertexIndices, ref Vector3[] positions, ref Vector2[] texCoords, ref Vector3[] norms)
    {
        if (!vertexIndices.TryGetValue((posID, texID, normID), out uint index))
        {
            index = (uint)finalVertices.Count;
            vertexIndices.Add((posID, texID, normID), index);
            finalVertices.Add(new Vertex(positions[posID], texCoords[texID], norms[normID]));
        }
        indices.Enqueue(index);
    }
}
