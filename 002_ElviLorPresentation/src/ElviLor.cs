/*
 * Holds each chart control's state: the Image that shows the chart, the bitmap the chart is copied
 * into, the handler delegates kept so they can be detached, and the debounced resize timer.
 */
using ElviLorPresentation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ElviLorPresentation
{
    public partial class ElviLor : System.Windows.Controls.ContentControl
    {
        private Image mContentImage;

        private WriteableBitmap mWriteableBitmap;

        private RoutedEventHandler OnUnloadedHandler;

        private RoutedEventHandler OnLoadedHandler;

        private SizeChangedEventHandler OnSizeChangedHandler;

        private ChartUpdatedHandler OnChartUpdatedHandler;

        private DispatcherTimer mResizeTimer;

        private bool mResizePending;
    }

}
