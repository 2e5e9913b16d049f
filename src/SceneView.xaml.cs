/*
 * Hosts a render target for a SceneViewModel taken from the DataContext and shows its image in
 * _ContentImage. Each DataContext change tears down the previous view model and target, then
 * builds a new target. The target's size comes from the control's size times the accumulated
 * visual-tree scale, clamped between 512 and 4096 pixels. Rendering is driven from
 * CompositionTarget.Rendering: the view model's Invalidated event only sets a flag, and the next
 * visible frame renders once and clears it. Mouse input is converted to render-target pixel
 * coordinates and forwarded to the view model. ShutDown must run before Startup so that handlers
 * are never attached twice.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    /// <summary>Interaction logic for SceneView.xaml</summary>
    public partial class SceneView : UserControl
    {
        /// <summary>
        /// Fixed in the constructor. It chooses between ImageSourceRenderTarget and
        /// WriteableBitmapRenderTarget, and GetImageSource casts _RenderTarget according to it.
        /// </summary>
        private readonly Boolean _UseImageSourceRenderTarget;
        /// <summary>
        /// Set by Invalidated and by Startup, cleared after each successful Render and in ShutDown.
        /// Several invalidations between two frames therefore lead to a single render.
        /// </summary>
        private Boolean _RenderingRequired;

        /// <summary>
        /// Pixel bounds that UpdateRenderSize applies to the scaled size.
        /// </summary>
        private const Int32 MinimumRenderSize = 512;
        private const Int32 MaximumRenderSize = 4096;
        /// <summary>
        /// Visual-tree scale multiplied by the render service scaling. Each frame compares it with
        /// a fresh value to detect a change.
        /// </summary>
        private Double _CurrentScaling;
        private SceneViewModel _ViewModel;
        private PrimaryRenderTarget _RenderTarget;

        public SceneView()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.SceneView_DataContextChanged;

            // Render tier 0 means WPF has no graphics hardware acceleration, so the writeable
            // bitmap target is used in that case.
            _UseImageSourceRenderTarget = RenderCapability.Tier > 0;
        }

        private void SceneView_DataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Always releases the old target and unhooks the old model first. Startup does nothing
            // if the new context is not a SceneViewModel or the designer is active.
            this.ShutDown();
            this.Startup();

            // Startup sets the flag, so a new model is drawn immediately instead of waiting for
            // the next frame.
            if (_RenderingRequired && _RenderTarget != null && _ViewModel != null)
            {
                _ViewModel.Render(_RenderTarget);
                _RenderingRequired = false;
            }
        }

        private void CompositionTarget_Rendering(Object sender, EventArgs e)
        {
            // A hidden control skips the frame but keeps the pending flag, so it renders once it
            // becomes visible.
            if (!this.IsVisible) return;

            try
            {
                Double scaling = this.GetGlobalScaling();

                // A change in a parent transform or in the service scaling resizes the target to
                // keep one target pixel per screen pixel.
                if (System.Math.Abs(_CurrentScaling - scaling) > Double.Epsilon)
                {
                    _CurrentScaling = scaling;

                    // When the control is not connected to a presentation source, the maximum
                    // square size is requested instead of RenderSize. UpdateRenderSize still
                    // multiplies it by the scale and clamps it.
                    if (PresentationSource.FromVisual(this) == null)
                    {
                        this.UpdateRenderSize(new Size(MaximumRenderSize, MaximumRenderSize));
                    }
                    else
                    {
                        this.UpdateRenderSize(this.RenderSize);
                    }
                }

                // If Render throws, the flag stays set and the next frame tries again.
                if (_RenderingRequired && _RenderTarget != null && _ViewModel != null)
                {
                    _ViewModel.Render(_RenderTarget);
                    _RenderingRequired = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private void SceneViewModel_Disposing(Object sender, EventArgs e)
        {
            // Releases the target and event subscriptions as soon as the model is being disposed,
            // without waiting for a DataContext change.
            this.ShutDown();
        }

        private void SceneViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only this property is acted on; it switches the target's multisample mode.
            if (e.PropertyName == "AntialiasingActivated")
            {
                this.ActivateAntialiasing(_ViewModel.AntialiasingActivated);
            }
        }

        private void SceneViewModel_Invalidated(Object sender, EventArgs e)
        {
            _RenderingRequired = true;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Recomputes the pixel size with the current scale, so layout changes resize the
            // target and viewport.
            this.UpdateRenderSize(sizeInfo.NewSize);
        }

        /// <summary>
        /// Walks from this control to the root, applying each visual's transform to the unit vector
        /// (1,0). The resulting length is the accumulated horizontal scale; a rotation leaves it at
        /// 1. Example: a parent ScaleTransform of 2 and a service scaling of 1.5 give 3.0.
        /// </summary>
        private Double GetGlobalScaling()
        {
            Vector scaling = new Vector(1, 0);

            DependencyObject dependencyObject = this;

            do
            {
                Visual visual;

                if ((visual = dependencyObject as Visual) != null)
                {
                    Transform transform = VisualTreeHelper.GetTransform(visual);

                    if (transform != null)
                    {
                        Matrix matrix = transform.Value;

                        scaling = matrix.Transform(scaling);
                    }
                }

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            while (dependencyObject != null);

            // Without a view model or render service, the factor is 1.
            return scaling.Length * (_ViewModel?.RenderService?.Scaling() ?? 1.0);
        }

        /// <summary>
        /// Converts a size in device-independent units to clamped pixels, applies it to the target
        /// and viewport when both exist, and returns it.
        /// </summary>
        private System.Drawing.Size UpdateRenderSize(Size renderSize)
        {
            System.Drawing.Size size = SimpleXTools.Convert(new Size(
                renderSize.Width * _CurrentScaling,
                renderSize.Height * _CurrentScaling));

            // A zero or negative size, for example before layout, becomes 1x1.
            if (size.Width <= 0 || size.Height <= 0)
            {
                size = new System.Drawing.Size(1, 1);
            }
            else
            {
                // Enlarges to the minimum while keeping the aspect ratio of the unscaled size.
                // Example: 300x200 at scale 1 becomes 512 wide and (200/300)*512 = 341 high.
                if (size.Width < MinimumRenderSize)
                {
                    Double r = renderSize.Height / renderSize.Width;

                    size.Width = MinimumRenderSize;
                    size.Height = (Int32)(r * size.Width);
                }
                else if (size.Height < MinimumRenderSize)
                {
                    Double r = renderSize.Width / renderSize.Height;

                    size.Height = MinimumRenderSize;
                    size.Width = (Int32)(r * size.Height);
                }

                // Example: 5000x2500 becomes 4096 wide and (2500/5000)*4096 = 2048 high.
                if (size.Width > MaximumRenderSize)
                {
                    Double r = renderSize.Height / renderSize.Width;

                    size.Width = MaximumRenderSize;
                    size.Height = (Int32)(r * size.Width);
                }
                else if (size.Height > MaximumRenderSize)
                {
                    Double r = renderSize.Width / renderSize.Height;

                    size.Height = MaximumRenderSize;
                    size.Width = (Int32)(r * size.Height);
                }
            }

            // While Startup runs, _RenderTarget is still null, so the size is only returned and
            // then passed to CreateRenderTarget.
            if (_ViewModel != null && _RenderTarget != null && size.Width > 0 && size.Height > 0)
            {
                _RenderTarget.Size = size;
                _ViewModel.SetViewPort(size.ToViewPort());
            }

            return size;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Takes keyboard focus on click so that key input reaches this control.
            this.Focus();

            // Forwards the press only if no element holds the capture and this control obtains it,
            // so moves and the release keep arriving during a drag outside the control.
            // CaptureMouse runs before the image check.
            if (_ViewModel != null && Mouse.Captured == null && this.CaptureMouse() && this.IsContentImageValid())
            {
                _ViewModel.OnMouseDown(SimpleXTools.ToMouseButtonEventArgs(e, this.ScaleScreenPoint(e.GetPosition(_ContentImage)), Keyboard.Modifiers));
            }

            // Marked as handled in every case, so the event does not bubble to parents.
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_ViewModel != null && this.IsContentImageValid())
            {
                _ViewModel.OnMouseMove(SimpleXTools.ToMouseMoveEventArgs(e, this.ScaleScreenPoint(e.GetPosition(_ContentImage)), Keyboard.Modifiers));
            }

            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // Releases the capture taken in OnMouseDown before forwarding the release.
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }

            if (_ViewModel != null && this.IsContentImageValid())
            {
                _ViewModel.OnMouseUp(SimpleXTools.ToMouseButtonEventArgs(e, this.ScaleScreenPoint(e.GetPosition(_ContentImage)), Keyboard.Modifiers));
            }

            e.Handled = true;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (_ViewModel != null && this.IsContentImageValid())
            {
                _ViewModel.OnMouseWheel(SimpleXTools.ToMouseWheelEventArgs(e, this.ScaleScreenPoint(e.GetPosition(_ContentImage)), Keyboard.Modifiers));
            }

            e.Handled = true;
        }

        private Boolean IsContentImageValid()
        {
            // Prevents division by zero in ScaleScreenPoint and stops events from being forwarded
            // before the image is laid out.
            return _ContentImage.ActualWidth > 0 && _ContentImage.ActualHeight > 0;
        }

        /// <summary>
        /// Maps a point in _ContentImage units to render-target pixels using target width divided
        /// by displayed width. Without a target it falls back to _CurrentScaling. Example: target
        /// 1024 wide, image 512 wide, point (100,50) becomes (200,100).
        /// </summary>
        private Point ScaleScreenPoint(Point pt)
        {
            Double scaling = _CurrentScaling;

            Int32? rtWidth = _RenderTarget?.Size.Width;

            if (rtWidth != null)
            {
                Double imgWidth = _ContentImage.ActualWidth;

                scaling = rtWidth.GetValueOrDefault() / imgWidth;
            }

            return (Point)((Vector) pt * scaling);
        }

        private void Startup()
        {
            _ViewModel = this.DataContext as SceneViewModel;

            if (!DesignerProperties.GetIsInDesignMode(this) && _ViewModel != null)
            {
                // The scale must be known before UpdateRenderSize computes the first pixel size.
                _CurrentScaling = this.GetGlobalScaling();

                System.Drawing.Size renderSize = this.UpdateRenderSize(this.RenderSize);

                this.CreateRenderTarget(renderSize);

                // Support is probed on the new target; antialiasing counts as supported if any
                // four-sample mode is available.
                _ViewModel.AntialiasingSupported =
                    _RenderTarget.GetMaximalMultiSampleMode(MultiSampleType.Four) != MultiSampleMode.None;
                _ViewModel.SetViewPort(renderSize.ToViewPort());
                this.ActivateAntialiasing(_ViewModel.AntialiasingActivated);

                // Binds the image only after the target exists, because GetImageSource casts and
                // reads it.
                _ContentImage.Source = this.GetImageSource();

                _RenderingRequired = true;
                
                // Events are subscribed last; ShutDown removes exactly these subscriptions.
                _ViewModel.Disposing += this.SceneViewModel_Disposing;
                _ViewModel.PropertyChanged += this.SceneViewModel_PropertyChanged;
                _ViewModel.Invalidated += this.SceneViewModel_Invalidated;

                CompositionTarget.Rendering += this.CompositionTarget_Rendering;
            }
        }

        private void CreateRenderTarget(System.Drawing.Size size)
        {
            // Both target kinds receive this flag, the negation of the device's IsExtended.
            Boolean present = !_ViewModel.RenderService.RenderDevice.IsExtended;

            if (_UseImageSourceRenderTarget)
            {
                _RenderTarget = new ImageSourceRenderTarget(
                    _ViewModel.RenderService.RenderDevice,
                    SurfaceFormat.Invalid,
                    size, Color4.Transparent, MultiSampleMode.None, present);
            }
            else
            {
                WriteableBitmapRenderTarget renderTarget = new WriteableBitmapRenderTarget(
                    _ViewModel.RenderService.RenderDevice,
                    SurfaceFormat.Invalid,
                    size, Color4.Transparent, MultiSampleMode.None, present);

                // Only this variant can replace its ImageSource, and the image is rebound whenever
                // it does.
                renderTarget.ImageSourceChanged += this.RenderTargetOnImageSourceChanged;

                _RenderTarget = renderTarget;
            }
        }

        private void RenderTargetOnImageSourceChanged(Object sender, EventArgs eventArgs)
        {
            _ContentImage.Source = this.GetImageSource();
        }

        private ImageSource GetImageSource()
        {
            if (!_UseImageSourceRenderTarget)
            {
                return ((WriteableBitmapRenderTarget) _RenderTarget).ImageSource;
            }
            else
            {
                return ((ImageSourceRenderTarget)_RenderTarget).ImageSource;
            }
        }

        private void ShutDown()
        {
            // Unhooking the frame handler first stops any further render on the target disposed
            // below. Every step tolerates null, so repeated calls are harmless.
            CompositionTarget.Rendering -= this.CompositionTarget_Rendering;

            if (_ViewModel != null)
            {
                _ViewModel.Disposing -= this.SceneViewModel_Disposing;
                _ViewModel.PropertyChanged -= this.SceneViewModel_PropertyChanged;
                _ViewModel.Invalidated -= this.SceneViewModel_Invalidated;
                _ViewModel = null;
            }

            _ContentImage.Source = null;
            _RenderTarget?.Dispose();
            _RenderTarget = null;
            _RenderingRequired = false;
        }

        private void ActivateAntialiasing(Boolean value)
        {
            // Requires a target. It is called only after Startup has created one, or while the
            // PropertyChanged subscription is active.
            MultiSampleMode mode = value ? _RenderTarget.GetMaximalMultiSampleMode(MultiSampleType.Four) : MultiSampleMode.None;

            _RenderTarget.MultiSampleMode = mode;
        }
    }
}
