/*
 * Dispatches one mouse event to a fixed list of editors in array order, which is top-first when
 * built by SceneEditorStack.GetActiveEditors. Each editor that is still active receives the shared
 * args object, and dispatch stops at the first one that leaves Handled true. Editors that went
 * inactive since the list was built are skipped. The cursor comes from the first editor in the
 * list.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System;
    using System.Windows.Input;

    public sealed class StackedSceneEditor
    {
        private readonly SceneEditor[] _Editors;

        public StackedSceneEditor(SceneEditor[] editors)
        {
            if (editors == null)
            {
                throw new ArgumentNullException(nameof(editors));
            }

            if (editors.Length == 0)
            {
                throw new ArgumentException("The specified editor array is empty.");
            }

            // The array is kept by reference, so later changes to it affect dispatch.
            _Editors = editors;
        }

        public Cursor Cursor => _Editors[0].Cursor;

        public void MouseDown(SceneEditorMouseButtonEventArgs args)
        {
            this.ExecuteEditorEvent(
                editor =>
                    {
                        editor.MouseDown(args);
                        return args.Handled;
                    });
        }

        public void MouseUp(SceneEditorMouseButtonEventArgs args)
        {
            this.ExecuteEditorEvent(
                editor =>
                    {
                        editor.MouseUp(args);
                        return args.Handled;
                    });
        }

        public void MouseMove(SceneEditorMouseMoveEventArgs args)
        {
            this.ExecuteEditorEvent(
                editor =>
                    {
                        editor.MouseMove(args);
                        return args.Handled;
                    });
        }

        public void MouseWheel(SceneEditorMouseWheelEventArgs args)
        {
            this.ExecuteEditorEvent(
                editor =>
                    {
                        editor.MouseWheel(args);
                        return args.Handled;
                    });
        }

        private void ExecuteEditorEvent(Func<SceneEditor, bool> editorEvent)
        {
            foreach (SceneEditor editor in _Editors)
            {
                if (editor.IsActive)
                {
                    // Handled is read from the shared args after each call, so if it arrives
                    // already true, dispatch stops after the first active editor.
                    if (editorEvent(editor))
                    {
                        break;
                    }
                }
            }
        }
    }
}
