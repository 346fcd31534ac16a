/*
 * Checks seeded terrain generation and the mesh generator's texture remap table. One test samples
 * block columns from two worlds built with the same seed and compares them. The other reads the
 * private remap bytes by reflection.
 */
namespace VoxelGame.Tests;

public class WorldTests
{
    private static Identifier[] Column(World world, int x, int z)
    {
        var column = new Identifier[world.Size.Y * 32];
        for (int y = 0; y < column.Length; y++)
        {
            world.GetBlock(new Vector3i(x, y, z), out Block? block);
            // The null-forgiving operator assumes every sampled coordinate yields a block.
            column[y] = block!.Identifier;
        }
        return column;
    }

    [Fact]
    public void CreatingAWorldGeneratesTerrainFromItsSeed()
    {
        Game.Run(() =>
        {
            World first = Game.NewWorld(1234);
            Identifier[] a = Column(first, 40, 50);
            Identifier[] b = Column(first, 90, 20);
            Assert.Contains(BaseContent.StoneBlock, a);
            Assert.Contains(BaseContent.GrassBlock, a.Concat(b));

            // A second world from the same seed must reproduce both columns exactly.
            World again = Game.NewWorld(1234);
            Assert.Equal(a, Column(again, 40, 50));
            Assert.Equal(b, Column(again, 90, 20));
        });
    }

    [Fact]
    public void UpsideDownRotationsMapSideTexturesLikeTheUprightOnes()
    {
        var remap = (byte[])typeof(VoxelGame.Engine.Chunks.Generation.MeshGenerator)
            .GetField("FACE_ROTATION_TEXTURE_REMAP", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
        // Each rotation owns six bytes, and the first four are taken as side faces; for example,
        // rotation 4 yields indices 24 to 27, joined into one string.
        IEnumerable<string> Sides(int first) => Enumerable.Range(first, 4).Select(r => string.Join(",", remap[(r * 6)..(r * 6 + 4)]));
        // Sorting ignores which rotation carries which side mapping, so rotations 4 to 7 only need
        // the same set as rotations 0 to 3.
        Assert.Equal(Sides(0).Order(), Sides(4).Order());
    }
}
