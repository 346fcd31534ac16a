namespace VoxelGame.Engine
{
    /// <summary>
    /// Names content as "mod:name". ToString writes that form and the string constructor reads it
    /// back, so chunk palettes, entity and inventory saves round-trip through it.
    /// </summary>
    public readonly record struct Identifier(string Mod, string Name)
    {
        /// <summary>
        /// Splits at the first ':'; text without one is read as a name with an empty mod.
        /// </summary>
        public Identifier(string identifier)
            : this(identifier[..Math.Max(identifier.IndexOf(':'), 0)], identifier[(identifier.IndexOf(':') + 1)..]) { }

        public override string ToString() => $"{Mod}:{Name}";
    }
}
