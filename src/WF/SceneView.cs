/*
 * Hosts a SceneViewModel in a WinForms control. Assigning a model creates a swap-chain render
 * target on the control's window handle, sized to the client area, and subscribes to the model's
 * Disposing, PropertyChanged and Invalidated events. ShutDown undoes both before a new model is
 * taken, when the model is disposed and when the control is disposed. Each paint has the model
 * render into the target and then presents it, and the model's Invalidated event queues those
 * paints. Mouse input and size changes are passed on to the model.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using Application = System.Windows.Forms.Application;

namespace Zenlelio.DortaRa.SimpleX.Extensions.WF
{
    public class SceneView : Control
    {
        /// <summary>
        /// Exists only while a model is attached outside design mode: Startup creates it from the
        /// model's render device, and ShutDown disposes it and sets it to null.
        /// </summary>
        private SwapChainRenderTarget _RenderTarget;
        private SceneViewModel _ViewModel;
        private Boolean _PermanentRendering;
        private System.ComponentModel.IContainer components;

        public SceneView()
        {
            this.SetStyle(ControlStyles.ResizeRedraw, true);

            this.InitializeComponent();
        }

        public SceneViewModel ViewModel
        {
            get
            {
                return _ViewModel;
            }
            set
            {
                // The old model is detached and its target disposed before the new one is set up.
                // Assigning the same model again rebuilds its target, and null leaves no target,
                // so painting then draws nothing.
                this.ShutDown();
                
                _ViewModel = value;
                
                this.Startup();
                
                this.Invalidate();
            }
        }

        public Boolean PermanentRendering
        {
            get { return _PermanentRendering; }
            set
            {
                if (_PermanentRendering != value)
                {
                    _PermanentRendering = value;

                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Once the model is disposed the control lets go of it, so later paints and mouse events
        /// do nothing.
        /// </summary>
        private void SceneViewModel_Disposing(Object sender, EventArgs e)
        {
            this.ShutDown();
        }
        
        private void SceneViewModel_Invalidated(Object sender, EventArgs e)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Runs only while subscribed, and Startup subscribes after creating _RenderTarget, so the
        /// target is there. Other property names are ignored.
        /// </summary>
        private void SceneViewModel_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AntialiasingActivated")
            {
                this.ActivateAntialiasing(_ViewModel.AntialiasingActivated);
            }
            else if (e.PropertyName == "Background")
            {
                _RenderTarget.Background = _ViewModel.Background;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            Size size = this.ClientSize;
            
            // A zero width or height, as before layout, keeps the last size. Startup uses 1 by 1
            // for the same case.
            if (_RenderTarget != null && _ViewModel != null && size.Width > 0 && size.Height > 0)
            {
                _RenderTarget.Size = size;
                _ViewModel.SetViewPort(size.ToViewPort());
            }           
        }

        /// <summary>
        /// Left empty so the control is not erased before each paint; the render target covers the
        /// whole client area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs args)
        {
        }

        protected override void OnPaint(PaintEventArgs args)
        {
            if (_ViewModel != null && _RenderTarget != null)
            {
                _ViewModel.Render(_RenderTarget);
                _RenderTarget.Present();
            }

            // Each paint queues the next one, so rendering runs continuously. Invalidate only
            // queues a paint message, so this does not recurse.
            if (_PermanentRendering)
            {
                _ViewModel?.Invalidate();
                this.Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            _ViewModel?.OnMouseDown(SimpleXTools.ToMouseButtonEventArgs(e, ModifierKeys, System.Windows.Input.MouseButtonState.Pressed));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            _ViewModel?.OnMouseUp(SimpleXTools.ToMouseButtonEventArgs(e, ModifierKeys, System.Windows.Input.MouseButtonState.Released));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            _ViewModel?.OnMouseMove(SimpleXTools.ToMouseMoveEventArgs(e, ModifierKeys));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            _ViewModel?.OnMouseWheel(SimpleXTools.ToMouseWheelEventArgs(e, ModifierKeys));
        }

        private void Startup()
        {
            if (!this.DesignMode && _ViewModel != null)
            {
                // Before layout the client area can be empty, as with a new control that is not
                // yet docked. 1 by 1 is used until OnSizeChanged passes the real size.
                Size size = this.ClientSize.Width > 0 && this.ClientSize.Height > 0 ? this.ClientSize : new Size(1, 1);

                // Reading Handle creates the window handle if it does not exist yet.
                _RenderTarget = new SwapChainRenderTarget(_ViewModel.RenderService.RenderDevice, this.Handle, SurfaceFormat.Invalid, size, this.ViewModel.Background, MultiSampleMode.None);

                // Antialiasing counts as supported when the target offers any multisampling mode
                // up to four samples.
                _ViewModel.AntialiasingSupported = _RenderTarget.GetMaximalMultiSampleMode(MultiSampleType.Four) != MultiSampleMode.None;
                _ViewModel.SetViewPort(size.ToViewPort());
                this.ActivateAntialiasing(_ViewModel.AntialiasingActivated);

                _ViewModel.Disposing += this.SceneViewModel_Disposing;
                _ViewModel.PropertyChanged += this.SceneViewModel_PropertyChanged;
                _ViewModel.Invalidated += this.SceneViewModel_Invalidated;
            }
        }

        private void ShutDown()
        {
            // In design mode Startup creates nothing, so there is nothing to tear down.
            if (!this.DesignMode)
            {
                if (_ViewModel != null)
                {
                    _ViewModel.Disposing -= this.SceneViewModel_Disposing;
                    _ViewModel.PropertyChanged -= this.SceneViewModel_PropertyChanged;
                    _ViewModel.Invalidated -= this.SceneViewModel_Invalidated;
                }

                if (_RenderTarget != null)
                {
                    _RenderTarget.Dispose();
                    _RenderTarget = null;
                }

                _ViewModel = null;
            }
        }

        /// <summary>
        /// Renders n frames back to back outside the message loop, invalidating the model before
        /// each one, and returns the elapsed wall-clock time. A model and a render target must be
        /// set.
        /// </summary>
        public TimeSpan PerformRenderTest(UInt32 n)
        {
            DateTime t1 = DateTime.Now;

            for (Int32 i = 0; i < n; i++)
            {
                _ViewModel.Invalidate();

                _ViewModel.Render(_RenderTarget);
                _RenderTarget.Present();
            }

            return DateTime.Now - t1;
        }

        private void ActivateAntialiasing(Boolean value)
        {
            // When on, this is the largest mode up to four samples that the target offers; when
            // off, it is none.
            MultiSampleMode mode = value ? _RenderTarget.GetMaximalMultiSampleMode(MultiSampleType.Four) : MultiSampleMode.None;

            if (_RenderTarget.MultiSampleMode != mode)
            {
                _RenderTarget.MultiSampleMode = mode;
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Releases the render target and the event handlers before the base control is
                // disposed.
                this.ShutDown();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
    }
}
