/*
 * Base for mouse-driven scene editors: subclasses override the four mouse handlers and the hooks,
 * while this class owns the active flag and the link to a SceneViewModel. Attach and Detach both
 * go through one private method. It calls OnSceneViewModelChanging with the old model still set,
 * swaps the model, then calls OnSceneViewModelChanged. Setting IsActive to a new value runs
 * OnActivationChanged, which stores the flag, calls Activate or Deactivate and raises
 * ActivityChanged. An editor must be detached before it is disposed.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System;

    public abstract class SceneEditor : Disposable
    {
        #region Constants and Fields

        private bool _IsActive;

        #endregion

        #region Constructors and Destructors

        protected SceneEditor(RenderService renderService)
        {
            this.RenderService = renderService;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // With disposing true this throws while a view model is still attached; base.Dispose
            // still runs from finally.
            try
            {
                if (disposing)
                {
                    if (this.SceneViewModel != null)
                    {
                        throw new InvalidOperationException("Scene editor has to be detached before disposing.");
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Public Events

        public event EventHandler ActivityChanged;

        #endregion

        #region Properties

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                // Assigning the current value does nothing and raises no event.
                if (_IsActive != value)
                {
                    this.OnActivationChanged(_IsActive, value);
                }
            }
        }

        /// <summary>
        /// Null until Attach and again after Detach.
        /// </summary>
        public SceneViewModel SceneViewModel { get; private set; }

        public RenderService RenderService { get; }

        public virtual System.Windows.Input.Cursor Cursor => System.Windows.Input.Cursors.Arrow;

        #endregion

        #region Public Methods and Operators

        public virtual void MouseDown(SceneEditorMouseButtonEventArgs args)
        {
        }

        public virtual void MouseUp(SceneEditorMouseButtonEventArgs args)
        {
        }

        public virtual void MouseMove(SceneEditorMouseMoveEventArgs args)
        {
        }

        public virtual void MouseWheel(SceneEditorMouseWheelEventArgs args)
        {
        }

        public void Attach(SceneViewModel sceneViewModel)
        {
            this.OnSceneViewModelChanged(sceneViewModel);
        }

        public void Detach()
        {
            this.OnSceneViewModelChanged(null);
        }

        private void OnSceneViewModelChanged(SceneViewModel sceneViewModel)
        {             
            this.OnSceneViewModelChanging();

            this.SceneViewModel = sceneViewModel;

            this.OnSceneViewModelChanged();
        }

        #endregion

        #region Methods

        protected virtual void OnSceneViewModelChanging()
        {            
        }

        protected virtual void OnSceneViewModelChanged()
        {
        }

        protected virtual void Activate()
        {
        }

        protected virtual void Deactivate()
        {
        }

        /// <summary>
        /// Overrides must call this base, since only it writes _IsActive. The flag is stored first,
        /// so Activate and Deactivate already see the new IsActive. If called directly with equal
        /// values, it skips both hooks but still raises ActivityChanged.
        /// </summary>
        protected virtual void OnActivationChanged(bool oldActivation, bool newActivation)
        {
            _IsActive = newActivation;

            if (oldActivation != newActivation)
            {
                if (newActivation)
                {
                    this.Activate();
                }
                else
                {
                    this.Deactivate();
                }
            }

            this.ActivityChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
