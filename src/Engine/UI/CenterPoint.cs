/*
 * Eight reference points for UI layout: the four corners, the centre, and the midpoints of the
 * bottom, left and top edges.
 */
namespace VoxelGame.Engine.UI
{
    public enum CenterPoint
    {
        BottomLeft,
        BottomRight,
        TopLeft,
        TopRight,
        Center,
        BottomCenter,
        LeftCenter,
        TopCenter
    }
}
