/*
 * Holds a station's identifier, display name and icon, which CraftingHelper registers and looks up
 * by identifier.
 */
using VoxelGame.Engine.Rendering;

namespace VoxelGame.Engine.Items;

public class CraftingStation(Identifier identifier, string displayName, Texture icon)
{
    public virtual Identifier Identifier { get; } = identifier;
    public virtual string DisplayName { get; } = displayName;
    public virtual Texture Icon { get; } = icon;
}
