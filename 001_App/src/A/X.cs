/*
 * Windows screen capture: copies a screen rectangle into a bitmap. Windows only.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace A
{
    public static partial class X
    {
        public static Bitmap A(Rectangle area)
        {
            Bitmap bitmap = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(area.Left, area.Top, 0, 0, area.Size);
            }
            return bitmap;
        }
    }
}
