/*
 * Carries a pointer move with the scene nodes under the pointer, alongside the positions, button
 * states and modifier keys held by the base class.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System.Windows;
    using System.Windows.Input;
    using GeoX;

    public sealed class SceneEditorMouseMoveEventArgs : SceneEditorMouseEventArgs
    {
        public SceneEditorMouseMoveEventArgs(Point windowPosition, Position3 screenPosition, Position3 modelPosition, SceneNode[] sceneNodes, MouseButtonStates buttonStates, ModifierKeys modifierKeys) 
            : base(windowPosition, screenPosition, modelPosition, buttonStates, modifierKeys)
        {
            this.SceneNodes = sceneNodes;
        }

        public SceneNode[] SceneNodes { get; }
    }
}
