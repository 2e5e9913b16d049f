/*
 * Carries a mouse button press or release: the button that changed and its new state, the scene
 * nodes under the pointer, and the positions, button states and modifier keys passed to the base.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System.Windows;
    using System.Windows.Input;
    using GeoX;

    public sealed class SceneEditorMouseButtonEventArgs : SceneEditorMouseEventArgs
    {
        public SceneEditorMouseButtonEventArgs(
            MouseButtonState buttonState,
            MouseButton changedButton,
            Point windowPosition,
            Position3 screenPosition,
            Position3 modelPosition,
            SceneNode[] sceneNodes,
            MouseButtonStates buttonStates,
            ModifierKeys modifierKeys)
            : base(windowPosition, screenPosition, modelPosition, buttonStates, modifierKeys)
        {
            this.ButtonState = buttonState;
            this.ChangedButton = changedButton;
            this.SceneNodes = sceneNodes;
        }

        public MouseButtonState ButtonState { get; }

        public MouseButton ChangedButton { get; }

        /// <summary>
        /// RotationCenterEditor reads Length to tell a hit from empty space, so this must not be
        /// null for that editor.
        /// </summary>
        public SceneNode[] SceneNodes { get; }        
    }
}
