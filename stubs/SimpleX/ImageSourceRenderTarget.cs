/*
 * Stand-in for the SimpleX engine, which is not part of this project: a render target that WPF
 * shows through ImageSource. Plain: each Deactivate copies the surface into a WriteableBitmap
 * that a DrawingImage shows, so ImageSource stays the same object when the size changes.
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
        private readonly DrawingGroup _Drawing = new DrawingGroup();
        private WriteableBitmap _Bitmap;

        public ImageSourceRenderTarget(RenderDevice device, SurfaceFormat format, Size size, Color4 background, MultiSampleMode multiSampleMode, bool present)
            : base(device, format, size, background, multiSampleMode, false)
        {
            ImageSource = new DrawingImage(_Drawing);
        }

        public ImageSource ImageSource { get; }

        public override void Deactivate(Surfaces surfaces = Surfaces.All)
        {
            base.Deactivate(surfaces);
            if (_Bitmap == null || _Bitmap.PixelWidth != Size.Width || _Bitmap.PixelHeight != Size.Height)
            {
                _Bitmap = new WriteableBitmap(Size.Width, Size.Height, 96, 96, PixelFormats.Pbgra32, null);
                _Drawing.Children = new DrawingCollection { new ImageDrawing(_Bitmap, new Rect(0, 0, Size.Width, Size.Height)) };
            }
            BitmapData data = Bitmap.LockBits(new Rectangle(0, 0, Size.Width, Size.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            try
            {
                _Bitmap.WritePixels(new Int32Rect(0, 0, Size.Width, Size.Height), data.Scan0, data.Stride * Size.Height, data.Stride);
            }
            finally
            {
                Bitmap.UnlockBits(data);
            }
        }
    }
}
