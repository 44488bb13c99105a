/*
 * Reads the desktop's vertical logical DPI through GDI and turns it into a factor relative to 96
 * DPI, then uses that factor to enlarge images and pixel values for high-DPI screens. ScaleImage
 * and GetScaledValue query the factor again on every call, so each call opens and releases a
 * screen device context. ResizeImage does not use the factor and resizes to an explicit width and
 * height.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelroVo.Helper
{
    public static class DpiScaling
    {
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        public enum DeviceCap
        {
            LOGPIXELSY = 90
        }
        public static float GetScalingFactor()
        {
            int LogicalScreenHeight;
            // FromHwnd with a zero handle gives a Graphics for the whole screen. The HDC taken
            // from it must be released before the Graphics is disposed, and the GetHdc,
            // GetDeviceCaps, ReleaseHdc order keeps that.
            using (Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                IntPtr desktop = g.GetHdc();
                LogicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
                g.ReleaseHdc(desktop);
            }

            // Example: 120 DPI gives 120 / 96 = 1.25, 144 gives 1.5 and 192 gives 2.
            float ScreenScalingFactor = (float)LogicalScreenHeight / 96f;

            return ScreenScalingFactor; // 1.25 = 125%
        }

        public static void AdjustButtonImageDpiScale(Button button)
        {
            var img = button.Image;
            if (img == null) return;
            // The scaled bitmap replaces the button's image. The previous image is not disposed
            // here.
            button.Image = ScaleImage(img);
        }

        public static Image ScaleImage(Image image)
        {
            var scalingFactor = DpiScaling.GetScalingFactor();

            var newSize = ScaleSize(image.Size, scalingFactor);
            var resizedImage = new Bitmap(newSize.Width, newSize.Height);
            using (var graphicsHandle = Graphics.FromImage(resizedImage))
            {

                var interpolationMode = InterpolationMode.HighQualityBicubic;
                // At a factor of exactly 2, each source pixel maps to a 2x2 block, so nearest
                // neighbour duplicates pixels instead of blurring them.
                if (scalingFactor >= 2)
                {
                    //This small adjustment for 200% to achieve a sharper look.
                    interpolationMode = InterpolationMode.NearestNeighbor;
                }

                graphicsHandle.InterpolationMode = interpolationMode;

                graphicsHandle.DrawImage(image, new Rectangle(new Point(), newSize));
            }
            return resizedImage;
        }

        private static Size ScaleSize(Size size, float scale)
        {
            // Casting truncates toward zero. A 15x15 image at 1.25 becomes 18x18, because 18.75 is
            // cut to 18.
            return new Size((int)(size.Width * scale), (int)(size.Height * scale));
        }

        public static int GetScaledValue(int origValue)
        {
            // Convert.ToInt32 rounds to the nearest value with ties to even, unlike ScaleSize's
            // truncation. For example, 10 at 1.25 gives 12.5, which becomes 12, and 3 at 1.5 gives
            // 4.5, which becomes 4.
            return Convert.ToInt32((origValue * GetScalingFactor()));
        }

        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            var destRect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);

            // Keeps the source's DPI metadata on the resized bitmap.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var g = System.Drawing.Graphics.FromImage(destImage))
            {
                // SourceCopy writes source pixels as they are instead of blending them with the
                // empty destination.
                g.CompositingMode = CompositingMode.SourceCopy;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY mirrors the source beyond its borders when sampling, so the
                    // bicubic filter does not pull in empty pixels and leave a faint edge.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }
    }
}
