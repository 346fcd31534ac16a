namespace VoxelGame.Engine
{
    /// <summary>
    /// Names shown in the window title, the main menu and the in-game HUD.
    /// </summary>
    public static class ApplicationDetails
    {
        public const string GameName = "VoxelGame";
        public const string Version = "Version 0.5a";
        public const string Copyright = "Copyright (c) VoxelGame contributors";
    }
}
