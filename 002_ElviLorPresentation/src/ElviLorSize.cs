using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElviLorPresentation
{
    public partial class ElviLor
    {
        /// <summary>
        /// Fits the bitmap to the chart size and hands the size to the context, whose update then
        /// renders. Under Stretch the chart takes the control's size, otherwise the context keeps
        /// its own. Before layout the size is 0: the bitmap is then 1 by 1 and the context keeps
        /// its size.
        /// </summary>
        private void sizeChange()
        {
            ElviLorContext context = Context;
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (context != null && HorizontalContentAlignment != HorizontalAlignment.Stretch && context.Width != 0)
            {
                width = context.Width;
            }
            if (context != null && VerticalContentAlignment != VerticalAlignment.Stretch && context.Height != 0)
            {
                height = context.Height;
            }

            int pixelWidth = Math.Max(width, 1);
            int pixelHeight = Math.Max(height, 1);
            if (mWriteableBitmap == null || mWriteableBitmap.PixelWidth != pixelWidth || mWriteableBitmap.PixelHeight != pixelHeight)
            {
                // 96 DPI, so the bitmap's size in device-independent units is its size in pixels.
                mWriteableBitmap = new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Bgra32, null);
            }

            if (context != null)
            {
                context.SetChartSize(width, height);
            }
        }
    }
}
