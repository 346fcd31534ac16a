/*
 * Holds frame delta and total game time as static values, replaced together on each SetTime call.
 */
namespace VoxelGame.Engine
{
    public static class Time
    {
        public static double DeltaTime { get; private set; }
        public static double GameTime { get; private set; }

        public static void SetTime(double deltaTime, double gameTime)
        {
            DeltaTime = deltaTime;
            GameTime = gameTime;
        }
    }
}
