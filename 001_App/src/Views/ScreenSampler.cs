/*
 * Captures screen pixels into SkiaSharp bitmaps and reads single pixel colours from them. On
 * Windows the capture comes back as a System.Drawing bitmap and is converted here; on macOS it
 * comes back as a Skia bitmap directly. Other systems throw NotImplementedException.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using A;
using Avalonia;
using Avalonia.Media;
using SkiaSharp;
using wa;
using Color = Avalonia.Media.Color;
using Point = Avalonia.Point;

namespace Views
{
    public class ScreenSampler
    {
        public static Color SampleScreenColor(Point point)
        {
            // Captures a 1×1 region at point and reads its only pixel; the Windows path truncates
            // the coordinates to integers.
            using var captured = CaptureScreenRegion(new SKRect((float)point.X, (float)point.Y, (float)point.X + 1, (float)point.Y + 1));
            var pixel = captured.GetPixel(0, 0);
            return new Color(pixel.Alpha, pixel.Red, pixel.Green, pixel.Blue);
        }

        public static SKBitmap CaptureScreenRegion(SKRect rect)
        {
            if (OperatingSystem.IsWindows())
            {
                using var captured = X.A(new Rectangle((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height));
                return ConvertToSkiaBitmap(captured);
            }
            else if (OperatingSystem.IsMacOS())
            {
                return App.Input.ScreenCapture.CaptureRegion(rect);
            }
            throw new NotImplementedException(ResourceKeys.fL());
        }

        /// <summary>
        /// Copies the locked bytes, Abs(Stride) × Height of them, as one block into the new Skia
        /// pixel buffer, with no per-pixel conversion. For a 1×1 32-bit source that is 4 bytes.
        /// </summary>
        public static SKBitmap ConvertToSkiaBitmap(System.Drawing.Bitmap bitmap)
        {
            var result = new SKBitmap(bitmap.Width, bitmap.Height, false);
            var pixels = result.GetPixels();
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
            var buffer = new byte[Math.Abs(data.Stride) * bitmap.Height];
            Marshal.Copy(data.Scan0, buffer, 0, buffer.Length);
            Marshal.Copy(buffer, 0, pixels, buffer.Length);
            bitmap.UnlockBits(data);
            return result;
        }
    }
}
