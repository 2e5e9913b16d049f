/*
 * Stand-in for the SimpleX engine, which is not part of this project: the render device and
 * render targets. Plain: no GPU and no multisampling; a target's pixels are a 32-bit ARGB
 * System.Drawing.Bitmap, and activating a target makes it the device's drawing surface.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Zenlelio.DortaRa.SimpleX
{
    /// <summary>
    /// Imitates a render device and its targets with GDI+ bitmaps. Activate makes a target the
    /// device's ActiveTarget, and Deactivate clears that only when this target holds it. Clear
    /// fills the bitmap with the background colour. Copy draws the surface into an OffscreenBuffer,
    /// whose pixels an OffscreenBufferLock exposes through a pointer and a stride. A swap chain
    /// target's Present draws the same surface into its window. Disposing a target deactivates it
    /// before freeing its bitmap.
    /// </summary>
    public enum RenderDeviceType
    {
        Hal
    }

    public sealed class RenderDeviceResetEventArgs : EventArgs
    {
    }

    public delegate void RenderDeviceResetEventHandler(RenderDevice device, RenderDeviceResetEventArgs args);

    public sealed class RenderDevice : IDisposable
    {
        public RenderDevice(RenderDeviceType type)
        {
        }

        /// <summary>Never raised: the stand-in device is never lost.</summary>
        public event RenderDeviceResetEventHandler DeviceReset
        {
            add { }
            remove { }
        }

        public bool IsExtended => false;

        internal PrimarySurfaceRenderTarget ActiveTarget { get; set; }

        public void Dispose()
        {
        }
    }

    public enum SurfaceFormat
    {
        Invalid,
        Default,
        A8R8G8B8
    }

    public enum MultiSampleMode
    {
        None
    }

    public enum MultiSampleType
    {
        Four,
        NonMaskable
    }

    public abstract class RenderTarget : IDisposable
    {
        public abstract MultiSampleMode MultiSampleMode { get; set; }

        public abstract MultiSampleMode GetMaximalMultiSampleMode(MultiSampleType multiSampleType);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public abstract class PrimaryRenderTarget : RenderTarget
    {
        public enum Surfaces
        {
            All
        }

        protected PrimaryRenderTarget(RenderDevice device, bool isWrapper, string name)
        {
            Device = device;
        }

        internal RenderDevice Device { get; }

        public abstract SurfaceFormat Format { get; }
        public abstract Size Size { get; set; }
        public abstract bool IsActive { get; }
        public abstract Color4 Background { get; set; }

        public abstract void Activate(Surfaces surfaces = Surfaces.All);
        public abstract void Deactivate(Surfaces surfaces = Surfaces.All);
        public abstract void Clear();
    }

    public class PrimarySurfaceRenderTarget : PrimaryRenderTarget
    {
        private readonly SurfaceFormat _Format;

        public PrimarySurfaceRenderTarget(RenderDevice device, SurfaceFormat format, Size size, Color4 background, MultiSampleMode multiSampleMode, bool lockable)
            : base(device, false, "PrimarySurfaceRenderTarget")
        {
            _Format = format;
            Bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            Background = background;
            MultiSampleMode = multiSampleMode;
        }

        internal Bitmap Bitmap { get; private set; }

        public override SurfaceFormat Format => _Format;
        public override bool IsActive => Device.ActiveTarget == this;
        public override Color4 Background { get; set; }
        public override MultiSampleMode MultiSampleMode { get; set; }

        /// <summary>A new size gives a new, uncleared surface.</summary>
        public override Size Size
        {
            get { return Bitmap.Size; }
            set
            {
                Bitmap.Dispose();
                Bitmap = new Bitmap(value.Width, value.Height, PixelFormat.Format32bppArgb);
            }
        }

        public override void Activate(Surfaces surfaces = Surfaces.All) => Device.ActiveTarget = this;

        public override void Deactivate(Surfaces surfaces = Surfaces.All)
        {
            if (IsActive)
            {
                Device.ActiveTarget = null;
            }
        }

        public override void Clear()
        {
            using (Graphics graphics = Graphics.FromImage(Bitmap))
            {
                graphics.Clear(Color.FromArgb(Background.A, Background.R, Background.G, Background.B));
            }
        }

        public override MultiSampleMode GetMaximalMultiSampleMode(MultiSampleType multiSampleType) => MultiSampleMode.None;

        public void Copy(OffscreenBuffer buffer)
        {
            using (Graphics graphics = Graphics.FromImage(buffer.Bitmap))
            {
                DrawInto(graphics);
            }
        }

        /// <summary>Draws the surface's pixels as they are, alpha included.</summary>
        internal void DrawInto(Graphics graphics)
        {
            graphics.CompositingMode = CompositingMode.SourceCopy;
            graphics.DrawImageUnscaled(Bitmap, 0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Deactivate();
                Bitmap.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Present draws the surface into the window.</summary>
    public sealed class SwapChainRenderTarget : PrimarySurfaceRenderTarget
    {
        private readonly IntPtr _Window;

        public SwapChainRenderTarget(RenderDevice device, IntPtr window, SurfaceFormat format, Size size, Color4 background, MultiSampleMode multiSampleMode)
            : base(device, format, size, background, multiSampleMode, false)
        {
            _Window = window;
        }

        public void Present()
        {
            using (Graphics graphics = Graphics.FromHwnd(_Window))
            {
                DrawInto(graphics);
            }
        }
    }

    public sealed class OffscreenBuffer : IDisposable
    {
        public OffscreenBuffer(RenderDevice device, SurfaceFormat format, Size size)
        {
            Bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
        }

        internal Bitmap Bitmap { get; }

        public Size Size => Bitmap.Size;

        public void Dispose() => Bitmap.Dispose();
    }

    /// <summary>Locks a rectangle of the buffer: 4 bytes a pixel, B G R A in memory.</summary>
    public sealed unsafe class OffscreenBufferLock : IDisposable
    {
        private readonly Bitmap _Bitmap;
        private readonly BitmapData _Data;

        public OffscreenBufferLock(OffscreenBuffer buffer, Rectangle rectangle)
        {
            _Bitmap = buffer.Bitmap;
            _Data = _Bitmap.LockBits(rectangle, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
        }

        public int Pitch => _Data.Stride;

        public void* MemoryPointer => _Data.Scan0.ToPointer();

        public void Dispose() => _Bitmap.UnlockBits(_Data);
    }
}
