/*
 * Immutable mouse input records for a scene view model. MouseButtonStates is a snapshot of the
 * left, middle and right buttons, and can turn a left-plus-right press into a middle press. An
 * abstract base holds the window position, the modifier keys and that snapshot, and its subclasses
 * add a wheel delta or the button that changed.
 */
using System;
using System.Windows.Input;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public class MouseButtonStates
    {
        public MouseButtonStates(MouseButtonState leftButton, MouseButtonState middleButton, MouseButtonState rightButton)
        {
            LeftButton = leftButton;
            MiddleButton = middleButton;
            RightButton = rightButton;
        }

        /// <summary>
        /// Starts with all three buttons released and sets only the named one; any other button,
        /// such as XButton1, throws InvalidOperationException.
        /// </summary>
        public MouseButtonStates(MouseButton button, MouseButtonState buttonState)
            : this(MouseButtonState.Released, MouseButtonState.Released, MouseButtonState.Released)
        {
            switch (button)
            {
                case MouseButton.Left:
                    LeftButton = buttonState;
                    break;
                case MouseButton.Middle:
                    MiddleButton = buttonState;
                    break;
                case MouseButton.Right:
                    RightButton = buttonState;
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Can not handle mouse button '{0}'.", button));
            }
        }

        /// <summary>
        /// When left and right are both pressed, returns a new snapshot with only the middle button
        /// pressed, so (Pressed, Released, Pressed) becomes (Released, Pressed, Released).
        /// Otherwise the same instance is returned unchanged, middle button state included.
        /// </summary>
        public static MouseButtonStates MiddleButtonSimulation(MouseButtonStates states)
        {
            if (states.LeftButton == MouseButtonState.Pressed && states.RightButton == MouseButtonState.Pressed)
            {
                return new MouseButtonStates(MouseButtonState.Released, MouseButtonState.Pressed, MouseButtonState.Released);
            }

            return states;
        }

        public MouseButtonState LeftButton { get; }
        public MouseButtonState MiddleButton { get; }
        public MouseButtonState RightButton { get; }
    }

    public sealed class SceneViewModelMouseWheelEventArgs : SceneViewModelMouseEventArgs
    {
        public SceneViewModelMouseWheelEventArgs(int delta, System.Windows.Point windowPosition, MouseButtonStates buttonStates, ModifierKeys modifierKeys)
            :
            base(windowPosition, buttonStates, modifierKeys)
        {
            Delta = delta;
        }

        /// <summary>
        /// Stored exactly as given, with no scaling.
        /// </summary>
        public int Delta { get; }
    }

    public sealed class SceneViewModelMouseMoveEventArgs : SceneViewModelMouseEventArgs
    {
        public SceneViewModelMouseMoveEventArgs(System.Windows.Point windowPosition, MouseButtonStates buttonStates, ModifierKeys modifierKeys)
            :
            base(windowPosition, buttonStates, modifierKeys)
        {
        }
    }

    public sealed class SceneViewModelMouseButtonEventArgs : SceneViewModelMouseEventArgs
    {
        /// <summary>
        /// buttonState and changedButton describe the single button that changed, while
        /// buttonStates holds the snapshot of all three buttons.
        /// </summary>
        public SceneViewModelMouseButtonEventArgs(MouseButtonState buttonState, MouseButton changedButton, System.Windows.Point windowPosition, MouseButtonStates buttonStates, ModifierKeys modifierKeys)
            :
            base(windowPosition, buttonStates, modifierKeys)
        {
            ButtonState = buttonState;
            ChangedButton = changedButton;
        }

        public MouseButtonState ButtonState { get; }
        public MouseButton ChangedButton { get; }
    }

    public abstract class SceneViewModelMouseEventArgs
    {
        protected SceneViewModelMouseEventArgs(System.Windows.Point windowPosition, MouseButtonStates buttonStates, ModifierKeys modifierKeys)
        {
            WindowPosition = windowPosition;
            ButtonStates = buttonStates;
            ModifierKeys = modifierKeys;
        }

        public System.Windows.Point WindowPosition { get; }
        public ModifierKeys ModifierKeys { get; }
        public MouseButtonStates ButtonStates { get; }

        /// <summary>
        /// These forward to ButtonStates, which the constructor accepts without a null check.
        /// </summary>
        public MouseButtonState LeftButtonState => ButtonStates.LeftButton;

        public MouseButtonState MiddleButtonState => ButtonStates.MiddleButton;

        public MouseButtonState RightButtonState => ButtonStates.RightButton;
    }
}
