/*
 * Renders scene nodes offscreen, either into WPF bitmaps or into a render target the caller
 * supplies, and owns a render device and a light-holding view mount until disposed. The public
 * render and screenshot overloads fill in missing arguments, from the caller or from a
 * SceneViewModel, and all pass to RenderCore. RenderCore can first fit the camera to the combined
 * bounds of the nodes, then runs a scene renderer over a view built from the camera state and the
 * target size. The bitmap paths render into a temporary ImageSourceRenderTarget and copy it into a
 * RenderTargetBitmap before that target is disposed. After disposal the device and view mount
 * fields are null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlelio.DortaRa.GeoX;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public sealed class RenderService : Disposable
    {
        /// <summary>
        /// Uses the Hal device type, logs system diagnostics and passes no scaling handler, so
        /// Scaling returns 1.0.
        /// </summary>
        public RenderService()
            : this(RenderDeviceType.Hal, true)
        {
        }

        /// <summary>
        /// Diagnostics are logged before the render device is created, so the log is written even
        /// if device creation throws. The view mount gets a LightSource(0) child, so every render
        /// that includes this mount carries that light.
        /// </summary>
        public RenderService(RenderDeviceType preferredRenderDeviceType, bool logSystemDiagnostics, Func<double> scalingHandler = null)
        {
            // Null is allowed here; Scaling then falls back to 1.0.
            _ScalingHandler = scalingHandler;

            if (logSystemDiagnostics)
            {
                LogSystemDiagnostics();
            }

            RenderDevice = new RenderDevice(preferredRenderDeviceType);
            _ViewMount = new ViewMount();
            _ViewMount.AddChild(new LightSource(0));
        }

        /// <summary>
        /// Releases the view mount before the device and nulls each field, so a second dispose
        /// skips them. A call with disposing false touches neither field.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_ViewMount != null)
                    {
                        _ViewMount.Dispose();
                        _ViewMount = null;
                    }

                    if (RenderDevice != null)
                    {
                        RenderDevice.Dispose();
                        RenderDevice = null;
                    }
                }
            }
            finally
            {
                // Dispose the base after any disposing (otherwise the Dispose(bool disposing) of our base class 
                // will be called before 'our' Dispose(bool disposing)
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Asks the handler on every call instead of caching its value. With no handler the result
        /// is 1.0; a handler returning 1.5 gives 1.5.
        /// </summary>
        internal double Scaling()
        {
            return _ScalingHandler?.Invoke() ?? 1.0;
        }

        /// <summary>
        /// Appends this service's view mount to the caller's nodes so that its light takes part.
        /// Uses the default camera state with fitting and anti-aliasing both on, so the camera is
        /// moved to frame every node, the mount included.
        /// </summary>
        public RenderResult RenderBitmap(IEnumerable<SceneNode> sceneNodes, Size size, Color backColor)
        {
            return RenderBitmapCore(null, sceneNodes.Concat(new SceneNode[] {_ViewMount}), size, backColor, CameraStateBuilder.DefaultCameraState, _ViewMount, true, true);
        }

        /// <summary>
        /// Same as the public overload, except that the caller chooses the starting camera and
        /// whether to fit the scene and to anti-alias.
        /// </summary>
        internal RenderResult RenderBitmap(IEnumerable<SceneNode> sceneNodes, CameraState cameraState, Size size, Color backColor, bool fitScene, bool antiAliasing)
        {
            return RenderBitmapCore(null, sceneNodes.Concat(new SceneNode[] {_ViewMount}), size, backColor, cameraState, _ViewMount, fitScene, antiAliasing);
        }

        /// <summary>
        /// Takes the background colour from the view model, then the next overload takes the
        /// viewport size from it, so both defaults come from the model.
        /// </summary>
        public RenderResult TakeScreenShot(SceneViewModel sceneViewModel)
        {
            return TakeScreenShot(sceneViewModel, SimpleXTools.Convert(sceneViewModel.Background));
        }

        public RenderResult TakeScreenShot(SceneViewModel sceneViewModel, Color backColor)
        {
            return TakeScreenShot(sceneViewModel, backColor, SimpleXTools.Size(sceneViewModel.ViewPort));
        }

        /// <summary>
        /// Uses the view model's own nodes and view mount, not this service's mount, and never fits
        /// the scene, so the image keeps the model's current camera.
        /// </summary>
        public RenderResult TakeScreenShot(SceneViewModel sceneViewModel, Color backColor, Size size)
        {
            return RenderBitmapCore(sceneViewModel.AnimationState, sceneViewModel.AllSceneNodes, size, backColor, sceneViewModel.CameraState, sceneViewModel.ViewMount, false, sceneViewModel.AntialiasingActivated);
        }

        /// <summary>
        /// Renders into a target that the caller owns and keeps, and returns only the resulting
        /// view state.
        /// </summary>
        public ViewState TakeScreenShot(SceneViewModel sceneViewModel, PrimaryRenderTarget renderTarget)
        {
            return RenderCore(sceneViewModel.AnimationState, sceneViewModel.AllSceneNodes, sceneViewModel.CameraState, sceneViewModel.ViewMount, false, renderTarget);
        }

        /// <summary>
        /// renderTargetType needs a constructor taking the device, surface format, size, converted
        /// colour, multisample mode and a bool, or Activator throws. The caller owns the returned
        /// target and must dispose it.
        /// </summary>
        public RenderTarget CreateScreenShotRenderTarget(Type renderTargetType, Size size, Color backColor, bool antiAliasing)
        {
            var backColorInternal = SimpleXTools.Convert(backColor);
            const bool enhancedSampling = false;
            const SurfaceFormat surfaceFormat = SurfaceFormat.Default;
            const MultiSampleMode multiSampleMode = MultiSampleMode.None;
            var offScreenRenderTarget = (RenderTarget)Activator.CreateInstance(renderTargetType, RenderDevice, surfaceFormat, size, backColorInternal, multiSampleMode, enhancedSampling);
            // The target is created with multisampling off and raised to its highest non-maskable
            // mode only when anti-aliasing is requested.
            offScreenRenderTarget.MultiSampleMode = antiAliasing ? offScreenRenderTarget.GetMaximalMultiSampleMode(MultiSampleType.NonMaskable) : MultiSampleMode.None;
            return offScreenRenderTarget;
        }

        /// <summary>
        /// The target is disposed when the using block ends, so its pixels are copied into a
        /// BitmapSource before the result is returned.
        /// </summary>
        private RenderResult RenderBitmapCore(AnimationState animationState, IEnumerable<SceneNode> sceneNodes, Size size, Color backColor, CameraState cameraState, ViewMount viewMount, bool fitScene, bool antiAliasing)
        {
            using (var imageSourceRenderTarget = (ImageSourceRenderTarget)CreateScreenShotRenderTarget(typeof(ImageSourceRenderTarget), size, backColor, antiAliasing))
            {
                var viewState = RenderCore(animationState, sceneNodes, cameraState, viewMount, fitScene, imageSourceRenderTarget);
                return new RenderResult(ToBitmapSource(imageSourceRenderTarget), viewState);
            }
        }

        private ViewState RenderCore(AnimationState animationState, IEnumerable<SceneNode> sceneNodes, CameraState cameraState, ViewMount viewMount, bool fitScene, PrimaryRenderTarget renderTarget)
        {
            // The viewport comes from the target's size, so the size given to the bitmap paths
            // sets the image resolution.
            var viewPort = SimpleXTools.ToViewPort(renderTarget.Size);

            if (fitScene)
            {
                // Bounds cover every node passed in, which on the bitmap paths includes the
                // appended view mount.
                var alignedBoxes = sceneNodes.Select(sceneNode => sceneNode.ComputeBounds());
                var bounds = AlignedBoxBuilder.ComputeAlignedBox(alignedBoxes);
                // Replaces the camera with one fitted to the combined box, starting from the
                // incoming camera state.
                cameraState = CameraStateBuilder.Fit(cameraState, bounds, false, cameraState);
            }

            using (var view = new View(cameraState, viewPort))
            {
                using (var sceneRenderer = new StandardSceneRenderer(RenderDevice))
                {
                    // The view state is read after Run, so it reflects the camera that was
                    // actually used; the renderer and the view are then disposed.
                    sceneRenderer.Run(animationState, view, new ViewMap(viewMount, view), renderTarget, sceneNodes);
                    return view.GetState();
                }
            }
        }

        private System.Windows.Media.Imaging.BitmapSource ToBitmapSource(ImageSourceRenderTarget imageSourceRenderTarget)
        {
            // At 96 DPI one device-independent unit is one pixel, so a 640×480 target gives a
            // 640×480 bitmap.
            var renderTargetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(imageSourceRenderTarget.Size.Width, imageSourceRenderTarget.Size.Height, 96, 96, System.Windows.Media.PixelFormats.Default);
            var drawingVisual = new System.Windows.Media.DrawingVisual();
            var renderTargetRectangle = new System.Windows.Rect(0, 0, imageSourceRenderTarget.Size.Width, imageSourceRenderTarget.Size.Height);

            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(imageSourceRenderTarget.ImageSource, renderTargetRectangle);
            }

            // Render draws the visual into the bitmap, so the bitmap no longer depends on the
            // render target, which is disposed afterwards.
            renderTargetBitmap.Render(drawingVisual);

            return renderTargetBitmap;
        }

        /// <summary>
        /// A null SystemInfo skips the system block, but display info is still logged. Each missing
        /// value is written as "---" through GetValue.
        /// </summary>
        private void LogSystemDiagnostics()
        {
            SystemInfo systemInfo = SystemDiagnostics.GetSystemInfo();
            if (systemInfo != null)
            {
                _Logger.InfoFormat("SystemInfo - start");
                _Logger.InfoFormat("\tOS Name: {0}", GetValue(systemInfo.OSName));
                _Logger.InfoFormat("\tDX Version: {0}.{1}", GetValue(systemInfo.DirectXMajorVersion), GetValue(systemInfo.DirectXMinorVersion));
                _Logger.InfoFormat("\tProcessor: {0}", GetValue(systemInfo.ProcessorName));
                _Logger.InfoFormat("  System Model: {0}", GetValue(systemInfo.SystemModelName));
                _Logger.InfoFormat("  Physical Memory: {0}", GetValue(systemInfo.PhysicalMemorySize));
                _Logger.InfoFormat("  D3D Debug Runtime (Debug level): {0}({1})", GetValue(systemInfo.IsD3DDebugRuntime), GetValue(systemInfo.D3DDebugLevel));
                _Logger.InfoFormat("SystemInfo - end");
            }

            DisplayInfoCollection customDisplayInfoCollection = SystemDiagnostics.GetDisplayInfo();

            foreach (DisplayInfo info in customDisplayInfoCollection)
            {
                _Logger.InfoFormat("DisplayInfo - start");
                _Logger.InfoFormat("\tDevice Description: {0}", GetValue(info.DeviceDescription));
                _Logger.InfoFormat("\tDevice Memory: {0}", GetValue(info.DeviceMemorySize));
                _Logger.InfoFormat("\tDevice ChipType: {0}", GetValue(info.ChipType));
                _Logger.InfoFormat("\tDevice Manufacturer: {0}", GetValue(info.Manufacturer));
                _Logger.InfoFormat("\tDriver Name: {0}", GetValue(info.DriverName));
                _Logger.InfoFormat("\tDriver Version: {0}", GetValue(info.DriverVersion));
                _Logger.InfoFormat("\tDriver Date: {0}", GetValue(info.DriverDate));
                _Logger.InfoFormat("\tDriver Attributes: {0}", GetValue(info.DriverAttributes));
                _Logger.InfoFormat("\tDisplay Width: {0}", GetValue(info.DisplayWidth));
                _Logger.InfoFormat("\tDisplay Height: {0}", GetValue(info.DisplayHeight));
                _Logger.InfoFormat("\tDisplay Bpp: {0}", GetValue(info.DisplayBpp));
                _Logger.InfoFormat("\tDisplay Refresh Rate: {0}", GetValue(info.DisplayRefreshRate));
                _Logger.InfoFormat("\tNo Hardware: {0}", GetValue(info.NoHardware));
                _Logger.InfoFormat("\tD3D Acceleration Exists: {0}", GetValue(info.D3DAccelerationExists));
                _Logger.InfoFormat("\tD3D Acceleration Enabled: {0}", GetValue(info.D3DAccelerationEnabled));
                _Logger.InfoFormat("DisplayInfo - end");
            }
        }

        /// <summary>
        /// There are two overloads because reference types and nullable value types need different
        /// null tests. For example, a null string and an empty int? both become "---", while 8
        /// becomes a boxed 8.
        /// </summary>
        private static object GetValue<T>(T value) where T : class
        {
            return (object)value ?? "---";
        }

        private static object GetValue<T>(T? nullable) where T : struct
        {
            return nullable.HasValue ? (object)nullable.Value : "---";
        }

        /// <summary>
        /// Set only by the constructor and nulled by Dispose.
        /// </summary>
        public RenderDevice RenderDevice
        {
            get;
            private set;
        }

        /// <summary>
        /// Not readonly, because Dispose sets it to null.
        /// </summary>
        private ViewMount _ViewMount;
        private readonly Func<double> _ScalingHandler;
        private log4net.ILog _Logger = LogExtensions.GetLogger("SimpleX.Core", "RenderService");

        /// <summary>
        /// Pairs the rendered image with the view state of the camera that produced it.
        /// </summary>
        public class RenderResult
        {
            public RenderResult(System.Windows.Media.Imaging.BitmapSource bitmapSource, ViewState viewState)
            {
                BitmapSource = bitmapSource;
                ViewState = viewState;
            }

            public System.Windows.Media.Imaging.BitmapSource BitmapSource { get; private set; }
            public ViewState ViewState { get; private set; }
        }
    }
}
