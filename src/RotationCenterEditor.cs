/*
 * Sets the scene's rotation center with a single click. MouseDown on a hit scene node records the
 * window position. MouseUp then assigns the clicked model position to
 * SceneViewModel.RotationCenter if the pointer moved at most one unit. The editor deactivates
 * after that click either way, and a press on empty space deactivates it at once.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System.Windows;

    public sealed class RotationCenterEditor : SceneEditor
    {
        #region Constants and Fields

        private Point _StartMousePosition;

        #endregion

        #region Constructors and Destructors

        public RotationCenterEditor(RenderService renderService)
            : base(renderService)
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <inheritdoc />
        public override System.Windows.Input.Cursor Cursor => System.Windows.Input.Cursors.Cross;

        public override void MouseDown(SceneEditorMouseButtonEventArgs args)
        {
            if (args.SceneNodes.Length > 0)
            {
                _StartMousePosition = args.WindowPosition;
            }
            else
            {
                this.IsActive = false;
            }

            args.Handled = true;
        }

        public override void MouseUp(SceneEditorMouseButtonEventArgs args)
        {
            if (this.IsActive)
            {
                // For example, a press at (100,100) and release at (100.6,100.8) is a distance of
                // 1.0 and sets the center; a release at (102,100) counts as a drag and only
                // deactivates.
                if ((_StartMousePosition - args.WindowPosition).Length <= 1)
                {
                    this.SceneViewModel.RotationCenter = args.ModelPosition;
                }

                this.IsActive = false;
            }

            args.Handled = true;
        }

        public override void MouseMove(SceneEditorMouseMoveEventArgs args)
        {
            args.Handled = true;
        }

        public override void MouseWheel(SceneEditorMouseWheelEventArgs args)
        {
            // Wheel events stay unhandled, so the stacked dispatch offers them to the next active
            // editor.
            args.Handled = false;
        }

        #endregion
    }
}
