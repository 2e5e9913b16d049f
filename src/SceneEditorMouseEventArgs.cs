namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System.Windows;
    using System.Windows.Input;
    using GeoX;

    public abstract class SceneEditorMouseEventArgs
    {
        protected SceneEditorMouseEventArgs(Point windowPosition, Position3 screenPosition, Position3 modelPosition, MouseButtonStates buttonStates, ModifierKeys modifierKeys)
        {
            this.WindowPosition = windowPosition;
            this.ScreenPosition = screenPosition;
            this.ModelPosition = modelPosition;
            this.ButtonStates = buttonStates;
            this.ModifierKeys = modifierKeys;            
        }

        public Point WindowPosition { get; }

        public Position3 ScreenPosition { get; }

        public Position3 ModelPosition { get; }

        public ModifierKeys ModifierKeys { get; }

        /// <summary>
        /// Gets the state of each mouse button.
        /// </summary>
        public MouseButtonStates ButtonStates { get; }

        /// <summary>
        /// Gets a value that indicates the left button state.
        /// </summary>
        public MouseButtonState LeftButtonState => this.ButtonStates.LeftButton;

        /// <summary>
        /// Gets a value that indicates the middle button state.
        /// </summary>
        public MouseButtonState MiddleButtonState => this.ButtonStates.MiddleButton;

        /// <summary>
        /// Gets a value that indicates the right button state.
        /// </summary>
        public MouseButtonState RightButtonState => this.ButtonStates.RightButton;

        public bool Handled { get; set; }
    }
}
