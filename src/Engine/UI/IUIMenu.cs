/*
 * Base menu: half-second close animation, closeable with Escape, and Close and Render do nothing.
 */
namespace VoxelGame.Engine.UI
{
    public class IUIMenu
    {
        public virtual float CloseAnimationTime { get; } = 0.5f;
        public virtual bool IsEscapeCloseable { get; } = true;

        public virtual void Close() { }
        public virtual void Render(float timeDelta) { }
    }
}
