/*
 * Reads and writes the world save file. It holds a length-prefixed JSON header, a count followed
 * by chunk records (three int coordinates, a byte length and the bytes), and a count followed by
 * entity records (a GUID string, a byte length and the bytes). ReadWorldSave reads the fields in
 * the same order SaveWorldSave writes them.
 */
using Newtonsoft.Json;
using OpenTK.Mathematics;

namespace VoxelGame.Engine.Chunks;

#pragma warning disable CS8618
#pragma warning disable CS0169

[Serializable()]
public class WorldSave
{
    /// <summary>
    /// Reads only the leading JSON string and leaves the reader at the chunk count.
    /// </summary>
    public static bool ReadHeaderOnly(BinaryReader reader, out WorldSaveData data)
    {
        data = JsonConvert.DeserializeObject<WorldSaveData>(reader.ReadString());

        return data != null;
    }

    public static bool ReadWorldSave(BinaryReader reader, out WorldSave? data)
    {
        data = null;

        if (!WorldSave.ReadHeaderOnly(reader, out var header) || header == null)
            return false;

        int chunkDataCount = reader.ReadInt32();
        Dictionary<Vector3i, byte[]> chunkData = [];
        for (int i = 0; i < chunkDataCount; i++)
        {
            // The arguments are read left to right, so the three coordinates are read before the
            // length and the data.
            chunkData.Add(
                new(reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32()),
                reader.ReadBytes(reader.ReadInt32()));
        }

        int entityDataCount = reader.ReadInt32();
        Dictionary<Guid, byte[]> entityData = [];
        for (int i = 0; i < entityDataCount; i++)
        {
            entityData.Add(
                Guid.Parse(reader.ReadString()),
                reader.ReadBytes(reader.ReadInt32()));
        }

        // The result is built only after both sections have been read in full.
        data = new WorldSave()
        {
            Information = header,
            ChunkData = chunkData,
            Entities = entityData,
        };

        return true;
    }

    public static void SaveWorldSave(BinaryWriter writer, WorldSave data)
    {
        writer.Write(JsonConvert.SerializeObject(data.Information));

        writer.Write(data.ChunkData.Count); 
        foreach (var (pos, bytes) in data.ChunkData)
        {
            writer.Write(pos.X);
            writer.Write(pos.Y);
            writer.Write(pos.Z);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        writer.Write(data.Entities.Count);
        foreach (var (id, bytes) in data.Entities)
        {
            writer.Write(id.ToString());
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
    }

    public WorldSaveData Information = new WorldSaveData();

    public Dictionary<Vector3i, byte[]> ChunkData = new();

    public Dictionary<Guid, byte[]> Entities = new();
}

[Serializable()]
public class WorldSaveData
{
    public double WorldTime = 0.0f;
    public int WorldSeed;
    
    public ulong CurrentTick = 0;

    public string WorldVersion = "v1";

    public string Name = "Untitled World";

    /// <summary>
    /// The name that will be used within the file system for the world save.
    /// </summary>
    [NonSerialized]
    public string SaveName = "Untitled_World";

    public DateTime LastPlayed = DateTime.Now;
    /// <summary>
    /// Width and depth in chunks; World fixes the height at 6.
    /// </summary>
    public int WorldSize = 2;
}

public class WorldSaveDataDisplay
{
    public string Name = "Untitled World";
    public string SaveName = "Untitled_World";
    public DateTime LastPlayed = DateTime.Now;
    /// <summary>
    /// A display string, not a count of chunks.
    /// </summary>
    public string WorldSize = "0mb";
}
