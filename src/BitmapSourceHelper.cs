/*
 * Extension helpers that store WPF bitmaps as PNG files, read them back, and compare two bitmaps
 * byte by byte within a tolerance.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public static class BitmapSourceHelper
    {
        public static void Save(this BitmapSource bitmapSource, string fileName)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            // FileMode.Create replaces any existing file.
            using(FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                encoder.Save(fileStream);
                fileStream.Close();
            }
        }

        public static BitmapSource Load(string fileName)
        {
            // OnLoad decodes the whole file immediately so it is not kept open, and
            // PreservePixelFormat keeps the stored format so that Compare's format check can
            // match.
            PngBitmapDecoder decoder = new PngBitmapDecoder(new Uri(fileName, UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            return decoder.Frames[0];
        }

        public static byte[] ToByteStream(this BitmapSource source)
        {
            // Rounds bits up to whole bytes per row: 10 pixels at 32 bits give 40 bytes, and 3
            // pixels at 1 bit give 1 byte.
            int rowByteCount = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            byte[] result = new byte[source.PixelHeight * rowByteCount];
            source.CopyPixels(result, rowByteCount, 0);
            return result;
        }

        public static bool Compare(this BitmapSource source0, BitmapSource source1, uint tolerance)
        {
            if(source0.PixelWidth != source1.PixelWidth ||
                source0.PixelHeight != source1.PixelHeight ||
                source0.Format != source1.Format)
            {
                return false;
            }
            byte[] bitmap0 = source0.ToByteStream();
            byte[] bitmap1 = source1.ToByteStream();

            // The tolerance applies to each byte, that is to each channel and not to whole pixels;
            // a tolerance of 0 demands exact equality.
            for(int i = 0; i < bitmap0.Length; i++)
            {
                if(System.Math.Abs(bitmap0[i] - bitmap1[i]) > tolerance)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
