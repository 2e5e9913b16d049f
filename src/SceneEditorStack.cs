/*
 * Keeps a stack of editors bound to one SceneViewModel. Push attaches an editor and subscribes to
 * its ActivityChanged, and Pop detaches the top one. After either step or any activity change,
 * ActiveEditor is recomputed as the topmost active editor, and ActiveEditorChanged fires only when
 * that reference changes. GetActiveEditors returns the active editors, top first, wrapped for
 * event dispatch. Disposing detaches every editor without disposing it, so the caller keeps
 * ownership and can dispose them afterwards.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class SceneEditorStack : Disposable
    {
        #region Constants and Fields

        private readonly Stack<SceneEditor> _Editors = new Stack<SceneEditor>();

        private SceneEditor _ActiveEditor;
        private readonly SceneViewModel _SceneViewModel;

        #endregion

        #region Constructors and Destructors

        public SceneEditorStack(SceneViewModel sceneViewModel)
        {
            if (sceneViewModel == null) {
                throw new ArgumentNullException("sceneViewModel");
            }

            _SceneViewModel = sceneViewModel;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            try {
                this.DetachEditors();
            }
            finally {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Public Events

        public event EventHandler ActiveEditorChanged;

        #endregion

        #region Properties

        public int Count => _Editors.Count;

        public SceneEditor ActiveEditor
        {
            get { return _ActiveEditor; }
            private set
            {
                if (!ReferenceEquals(_ActiveEditor, value))
                {
                    _ActiveEditor = value;
                    this.OnActiveEditorChanged();
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        public void Push(SceneEditor editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException(nameof(editor));
            }

            // Attaching before pushing means the editor already holds its view model by the time
            // it can become ActiveEditor.
            this.AttachEditor(editor);

            _Editors.Push(editor);

            this.UpdateActiveEditor();
        }

        public void Pop()
        {
            this.CheckIfEmpty();

            // Detach runs before removal, so the editor unregisters while still on the stack; the
            // popped editor is not disposed.
            this.DetachEditor(_Editors.Peek());

            _Editors.Pop();

            this.UpdateActiveEditor();
        }

        public SceneEditor Peek()
        {
            this.CheckIfEmpty();

            return _Editors.Peek();
        }

        public StackedSceneEditor GetActiveEditors()
        {
            // Stack enumeration runs from top to bottom, so the array is top-first; for example,
            // pushing A then B with both active gives [B, A].
            SceneEditor[] activeEditors = _Editors.Where(editor => editor.IsActive).ToArray();

            // Null stands for no active editor, because StackedSceneEditor rejects an empty array.
            if (activeEditors.Length == 0) {
                return null;
            }

            return new StackedSceneEditor(activeEditors);
        }

        private void AttachEditor(SceneEditor sceneEditor)
        {
            sceneEditor.Attach(_SceneViewModel);
            sceneEditor.ActivityChanged += this.SceneEditor_ActivityChanged;
        }

        private void DetachEditor(SceneEditor sceneEditor)
        {
            sceneEditor.Detach();
            sceneEditor.ActivityChanged -= this.SceneEditor_ActivityChanged;
        }
        
        #endregion

        #region Methods

        private void DetachEditors()
        {
            // The stack is cleared only after the loop, since it must not change during foreach.
            foreach (SceneEditor sceneEditor in _Editors)
            {
                this.DetachEditor(sceneEditor);
            }

            _Editors.Clear();

            // Set on the field directly, so disposal raises no ActiveEditorChanged.
            _ActiveEditor = null;
        }

        private void SceneEditor_ActivityChanged(object sender, EventArgs e)
        {
            this.UpdateActiveEditor();
        }

        private void CheckIfEmpty()
        {
            if (_Editors.Count == 0)
            {
                throw new InvalidOperationException("The editor stack is empty.");
            }
        }

        private void UpdateActiveEditor()
        {
            // For example, with B above A, B inactive and A active, A becomes the active editor;
            // if none is active the result is null.
            this.ActiveEditor = _Editors.FirstOrDefault(editor => editor.IsActive);
        }

        private void OnActiveEditorChanged()
        {
            this.ActiveEditorChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
