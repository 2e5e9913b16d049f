/*
 * Routes each of the four mouse events to a caller-supplied delegate, so behavior can be composed
 * without subclassing SceneEditor. A delegate left null makes its event do nothing and leaves
 * Handled as it was, which lets StackedSceneEditor pass the event on.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System;

    public sealed class MouseDelegateEditor : SceneEditor
    {
        public MouseDelegateEditor(RenderService renderService)
            : base(renderService)
        {
        }

        public Action<SceneEditorMouseButtonEventArgs> MouseDownAction { get; set; }

        public Action<SceneEditorMouseButtonEventArgs> MouseUpAction { get; set; }

        public Action<SceneEditorMouseMoveEventArgs> MouseMoveAction { get; set; }

        public Action<SceneEditorMouseWheelEventArgs> MouseWheelAction { get; set; }

        /// <summary>
        /// The args object goes to the delegate unchanged; setting Handled there stops dispatch to
        /// lower editors.
        /// </summary>
        public override void MouseDown(SceneEditorMouseButtonEventArgs args)
        {
            MouseDownAction?.Invoke(args);
        }

        public override void MouseUp(SceneEditorMouseButtonEventArgs args)
        {
            MouseUpAction?.Invoke(args);
        }

        public override void MouseMove(SceneEditorMouseMoveEventArgs args)
        {
            MouseMoveAction?.Invoke(args);
        }

        public override void MouseWheel(SceneEditorMouseWheelEventArgs args)
        {
            MouseWheelAction?.Invoke(args);
        }
    }
}
