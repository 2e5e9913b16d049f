/*
 * Renders into an inner PrimarySurfaceRenderTarget and copies finished frames into a
 * WriteableBitmap that WPF can display through ImageSource. Almost every member forwards to the
 * inner target. On Deactivate, the surface is copied into the bitmap whenever their sizes agree. A
 * size change resizes the surface at once but leaves creating a new bitmap to a 50 ms
 * DispatcherTimer tick, which then raises ImageSourceChanged. Size here is System.Drawing.Size,
 * with integer width and height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System.Drawing;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    ///   Render target that can share its surface with a WriteableBitmap instance.
    /// </summary>
    public sealed class WriteableBitmapRenderTarget : PrimaryRenderTarget
    {
        /// <summary>
        /// Does the actual rendering; every forwarded member reads or writes it.
        /// </summary>
        private PrimarySurfaceRenderTarget _SurfaceRenderTarget;

        /// <summary>
        /// Used to create the offscreen copy buffer in UpdateBitmap.
        /// </summary>
        private RenderDevice _RenderDevice;
        
        /// <summary>
        /// One-shot timer: the Size setter starts it and each tick stops it.
        /// </summary>
        private DispatcherTimer _ResizeTimer;

        #region Construction / Destruction

        public WriteableBitmapRenderTarget(
            RenderDevice renderDevice,
            SurfaceFormat format,
            Size size,
            Color4 background,
            MultiSampleMode multiSampleMode,
            bool lockable)
            : base(renderDevice, true, "WriteableBitmapRenderTarget")
        {
            // Multisampling is refused up front, consistent with GetMaximalMultiSampleMode always
            // returning None.
            ExceptionHelper.ThrowArgumentExceptionIf(multiSampleMode != MultiSampleMode.None, "Multisample render targets are not supported.", "multiSampleMode");

            _SurfaceRenderTarget = new PrimarySurfaceRenderTarget(renderDevice, format, size, background, multiSampleMode, lockable);
            // The bitmap starts at the surface's size, so Deactivate can copy frames from the
            // start.
            ImageSource = CreateBitmap(size);
            _RenderDevice = renderDevice;
            // Created on the calling thread's dispatcher and not yet started; ResizeTimer_Tick
            // runs on that dispatcher.
            _ResizeTimer = new DispatcherTimer();
            _ResizeTimer.Tick += ResizeTimer_Tick;
            _ResizeTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    if(_ResizeTimer != null)
                    {
                        // Unsubscribing and stopping first keeps a pending tick from touching the
                        // disposed surface.
                        _ResizeTimer.Tick -= ResizeTimer_Tick;
                        _ResizeTimer.Stop();
                        _ResizeTimer = null;
                    }
                    // The bitmap is only dropped; ImageSourceChanged is not raised for this.
                    this.ImageSource = null;
                    _RenderDevice = null;
                    if(_SurfaceRenderTarget != null)
                    {
                        _SurfaceRenderTarget.Dispose();
                        _SurfaceRenderTarget = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Raised after a resize has replaced ImageSource with a new bitmap; the old instance
        /// receives no further frames.
        /// </summary>
        public event EventHandler ImageSourceChanged;
        #endregion

        #region Properties

        //
        // Summary:
        //     Gets the render target's surface format.
        public override SurfaceFormat Format
        {
            get
            {
                return _SurfaceRenderTarget.Format;
            }
        }

        //
        // Summary:
        //     Gets or sets the render target's surface size.
        public override Size Size
        {
            get
            {
                return _SurfaceRenderTarget.Size;
            }
            set
            {
                // An equal size returns early, so the timer starts only for a real change.
                if(value == _SurfaceRenderTarget.Size)
                {
                    return;
                }

                _SurfaceRenderTarget.Size = value;
                // The bitmap keeps its old size until the tick.
                _ResizeTimer.Start();
            }
        }

        //
        // Summary:
        //     Gets or sets a specified value indicating whether, and to what degree, to anti-alias
        //     elements drawn on the render target.
        public override MultiSampleMode MultiSampleMode
        {
            get
            {
                return _SurfaceRenderTarget.MultiSampleMode;
            }
            set
            {
                _SurfaceRenderTarget.MultiSampleMode = value;
            }
        }

        //
        // Summary:
        //     Gets a true or false value indicating whether the PrimaryRenderTarget is the active
        //     render target.
        public override bool IsActive
        {
            get
            {
                return _SurfaceRenderTarget.IsActive;
            }
        }

        /// <summary>
        ///   Gets the image source instance.
        /// </summary>
        public WriteableBitmap ImageSource
        {
            get;
            private set;
        }

        #endregion

        #region Properties

        //
        // Summary:
        //     Gets or sets the color used to clear the render target.
        public override Color4 Background
        {
            get
            {
                return _SurfaceRenderTarget.Background;
            }
            set
            {
                _SurfaceRenderTarget.Background = value;
            }
        }
        #endregion

        #region Methods

        //
        // Summary:
        //     Activates the render target for a specified data surface.
        //
        // Parameters:
        //   surfaces:
        //     A combination of values that determines which data surface to associate with the
        //     primary render target.
        public override void Activate(PrimaryRenderTarget.Surfaces surfaces = PrimaryRenderTarget.Surfaces.All)
        {
            _SurfaceRenderTarget.Activate(surfaces);
        }

        //
        // Summary:
        //     Deactivates the render target for a specified data surface.
        //
        // Parameters:
        //   surfaces:
        //     A combination of values that determines the data surface to target.
        public override void Deactivate(PrimaryRenderTarget.Surfaces surfaces = PrimaryRenderTarget.Surfaces.All)
        {
            _SurfaceRenderTarget.Deactivate(surfaces);
            // Copies only when the bitmap matches the surface; right after growing from 800x600 to
            // 1024x768, frames are skipped until the tick creates the larger bitmap.
            if(_SurfaceRenderTarget.Size == GetSize(ImageSource))
            {
                UpdateBitmap();
            }
        }

        //
        // Summary:
        //     Clears the render target.
        public override void Clear()
        {
            _SurfaceRenderTarget.Clear();
        }

        /// <summary>
        ///   Gets the maximal supported <see cref="MultiSampleMode"/> mode for the given <paramref name="multiSampleType"/>.
        /// </summary>
        /// <param name="multiSampleType"> Multisample type to query the maximal supported <see cref="MultiSampleMode"/> for.
        /// </param>
        /// <returns>
        ///   The maximal supported <see cref="MultiSampleMode"/> mode for the given <paramref name="multiSampleType"/>. Always <see cref="MultiSampleMode.None"/>.
        /// </returns>
        public override MultiSampleMode GetMaximalMultiSampleMode(MultiSampleType multiSampleType)
        {
            return MultiSampleMode.None;
        }
        #endregion

        private void ResizeTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Reads the surface size when the tick fires, so of several changes made before
                // it, only the latest is applied.
                ResizeBitmap(_SurfaceRenderTarget.Size);
                UpdateBitmap();
            }
            finally
            {
                // Stopping in finally keeps the timer from firing again even if resizing or
                // copying throws.
                _ResizeTimer.Stop();
            }
        }

        private WriteableBitmap CreateBitmap(Size size)
        {
            // At 96 DPI the bitmap's Width and Height in device-independent units equal its pixel
            // size, which GetSize relies on; Pbgra32 uses 4 bytes per pixel.
            return new WriteableBitmap(size.Width, size.Height, 96, 96, PixelFormats.Pbgra32, null);
        }
        
        private unsafe void UpdateBitmap()
        {
            // Copies into a temporary A8R8G8B8 buffer of the current size, whose 4-byte pixels
            // have the same in-memory byte order as Pbgra32 on a little-endian machine, then locks
            // the whole buffer.
            using(OffscreenBuffer copyBuffer = new OffscreenBuffer(_RenderDevice, SurfaceFormat.A8R8G8B8, this.Size))
            {
                _SurfaceRenderTarget.Copy(copyBuffer);
                Rectangle lockRect = new Rectangle(0, 0, copyBuffer.Size.Width, copyBuffer.Size.Height);
                using(OffscreenBufferLock offscreenBufferLock = new OffscreenBufferLock(copyBuffer, lockRect))
                {
                    // The total buffer size is row pitch times height: a pitch of 3200 with 600
                    // rows gives 1,920,000 bytes. The row pitch itself is passed as the stride, so
                    // any padding at the ends of rows is stepped over.
                    int bufferSize = offscreenBufferLock.Pitch * copyBuffer.Size.Height;
                    Int32Rect sourceRect = new Int32Rect(0, 0, copyBuffer.Size.Width, copyBuffer.Size.Height);
                    IntPtr data = new IntPtr(offscreenBufferLock.MemoryPointer);
                    this.ImageSource.WritePixels(sourceRect, data, bufferSize, offscreenBufferLock.Pitch);
                }
            }
        }

        private void ResizeBitmap(Size size)
        {
            if(GetSize(ImageSource) == size)
            {
                return;
            }
            // A WriteableBitmap's size is fixed when it is created, so a new instance replaces the
            // old one.
            ImageSource = CreateBitmap(size);
            if(ImageSourceChanged != null)
            {
                // Consumers holding the old instance have to rebind when this event fires.
                ImageSourceChanged(this, EventArgs.Empty);
            }
        }

        private static Size GetSize(ImageSource imageSource)
        {
            // Truncates the width and height to ints; at the 96 DPI that CreateBitmap uses, they
            // equal the pixel counts.
            return new Size((int)imageSource.Width, (int)imageSource.Height);
        }

    }
}
