/*
 * Stand-in for the SimpleX engine, which is not part of this project: a render target that WPF
 * shows through ImageSource. Plain: each Deactivate copies the surface into a WriteableBitmap.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Size = System.Drawing.Size;

namespace Zenlelio.DortaRa.SimpleX
{
    public sealed class ImageSourceRenderTarget : PrimarySurfaceRenderTarget
    {
        private WriteableBitmap _ImageSource;

        public ImageSourceRenderTarget(RenderDevice device, SurfaceFormat format, Size size, Color4 background, MultiSampleMode multiSampleMode, bool present)
            : base(device, format, size, background, multiSampleMode, false)
        {
            _ImageSource = new WriteableBitmap(size.Width, size.Height, 96, 96, PixelFormats.Pbgra32, null);
        }

        public ImageSource ImageSource => _ImageSource;

        public override void Deactivate(Surfaces surfaces = Surfaces.All)
        {
            base.Deactivate(surfaces);
            if (_ImageSource.PixelWidth != Size.Width || _ImageSource.PixelHeight != Size.Height)
            {
                _ImageSource = new WriteableBitmap(Size.Width, Size.Height, 96, 96, PixelFormats.Pbgra32, null);
            }
            BitmapData data = Bitmap.LockBits(new Rectangle(0, 0, Size.Width, Size.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            try
            {
                _ImageSource.WritePixels(new Int32Rect(0, 0, Size.Width, Size.Height), data.Scan0, data.Stride * Size.Height, data.Stride);
            }
            finally
            {
                Bitmap.UnlockBits(data);
            }
        }
    }
}
