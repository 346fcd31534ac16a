/*
 * Implemented by types that build their UI elements on request, sizing them by the given scale
 * factor.
 */
namespace VoxelGame.Engine.UI
{
    public interface IGenerateUIElements
    {
        public UIElement[] GenerateElements(float scale);
    }
}
