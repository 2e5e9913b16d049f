/*
 * Carries a mouse wheel turn as the integer Delta, alongside the positions, button states and
 * modifier keys held by the base class.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System.Windows;
    using System.Windows.Input;
    using GeoX;

    public sealed class SceneEditorMouseWheelEventArgs : SceneEditorMouseEventArgs
    {
        public SceneEditorMouseWheelEventArgs(int delta, Point windowPosition, Position3 screenPosition, Position3 modelPosition, MouseButtonStates buttonStates, ModifierKeys modifierKeys) 
            : base(windowPosition, screenPosition, modelPosition, buttonStates, modifierKeys)
        {
            this.Delta = delta;
        }

        public int Delta { get; }
    }
}
