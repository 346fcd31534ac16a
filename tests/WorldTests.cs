namespace VoxelGame.Tests;

public class WorldTests
{
    private static Identifier[] Column(World world, int x, int z)
    {
        var column = new Identifier[world.Size.Y * 32];
        for (int y = 0; y < column.Length; y++)
        {
            world.GetBlock(new Vector3i(x, y, z), out Block? block);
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

            World again = Game.NewWorld(1234);
            Assert.Equal(a, Column(again, 40, 50));
            Assert.Equal(b, Column(again, 90, 20));
        });
    }
}
