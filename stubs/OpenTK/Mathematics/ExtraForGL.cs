// Stands in for OpenTK 4 (not served by any registry here), written from the game's calls:
// the integer box that Monitors.GetPrimaryMonitor().ClientArea gives.
namespace OpenTK.Mathematics
{
    public struct Box2i(int minX, int minY, int maxX, int maxY)
    {
        public Vector2i Min = new(minX, minY);
        public Vector2i Max = new(maxX, maxY);

        public Vector2 Center => new((Min.X + Max.X) / 2f, (Min.Y + Max.Y) / 2f);
    }
}
