/*
 * Shows a chart context's pixels in a WPF control whose content is an unstretched Image backed by
 * a Bgra32 WriteableBitmap sized from the context's options. Setting Context moves the
 * ChartUpdated subscription and the context's handlers from the old context to the new one. The
 * bitmap is made on a Loaded event that finds a Context. After that, each ChartUpdated has the
 * context copy its pixels into the bitmap's back buffer, and until then updates draw nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Security;
using System.ComponentModel;
using System.Windows.Media;

namespace ElviLorPresentation
{
    public class EnMiniMap : ContentControl, IDisposable
    {
        /// <summary>
        /// Charting Renderer를 속성으로 설정하는 할 수 있게 한다.
        /// </summary>
        public static DependencyProperty ContextProperty = DependencyProperty.Register("Context", typeof(EnMiniMapContext), typeof(EnMiniMap), new PropertyMetadata(new PropertyChangedCallback(onContextChanged)));

        public static PropertyChangedCallback onContextChangedHandler;

        /// <summary>
        /// Delegates are kept in fields so the same instances are added to and removed from events.
        /// </summary>
        internal RoutedEventHandler OnUnloadedHandler;
        internal RoutedEventHandler OnLoadedHandler;
        internal ChartUpdatedHandler OnRenderHandler;

        internal Image mContentImage;
        internal WriteableBitmap mWriteableBitmap;

        public EnMiniMap()
        {
            mContentImage = new Image { Stretch = Stretch.None };
            Content = mContentImage;

            this.OnUnloadedHandler = new RoutedEventHandler(OnUnloaded);
            this.OnLoadedHandler = new RoutedEventHandler(OnLoaded);
            this.OnRenderHandler = new ChartUpdatedHandler(OnRender);

            // Only Loaded is hooked here; Unloaded is hooked in OnLoaded, once the control is
            // known to be outside the designer.
            this.Loaded += OnLoadedHandler;
        }

        public EnMiniMapContext Context
        {
            get { return (EnMiniMapContext)GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
        }

        public static void onContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // In the designer no events or handlers are bound.
            if (DesignerProperties.GetIsInDesignMode(sender) == false)
                if (sender != null)
                {
                    EnMiniMap view = (EnMiniMap)sender;

                    // The old context is detached first so it no longer redraws this view and its
                    // handlers let go of it.
                    if(e.OldValue != null)
                    {
                        // Unbind Event
                        EnMiniMapContext ctx = (EnMiniMapContext)e.OldValue;
                        ctx.ChartUpdated -= view.OnRenderHandler;

                        // Removing Handlers
                        foreach (IChartHandler handler in ctx.Handlers)
                            handler.Release(view);
                    }

                    // Clearing Context to null leaves the view with no update subscription and no
                    // handlers.
                    if(e.NewValue != null)
                    {
                        // Bind Event
                        EnMiniMapContext ctx = (EnMiniMapContext)e.NewValue;
                        ctx.ChartUpdated += view.OnRenderHandler;

                        // Adding Handlers
                        foreach (IChartHandler handler in ctx.Handlers)
                            handler.Init(view);
                    }
                }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                this.OnInitialize();
                this.Unloaded += OnUnloadedHandler;
            }

        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Only this subscription is removed; the context's ChartUpdated stays bound until
            // Context changes.
            this.Unloaded -= OnUnloadedHandler;
        }

        private void OnRender(object sender, EventArgs e)
        {
            this.Render();
        }

        private void OnInitialize()
        {
            // The bitmap is made once and later Loaded events reuse it, so its size comes from the
            // options seen first. With Bgra32 each pixel is 4 bytes, so a width of 256 needs rows
            // of at least 1024 bytes.
            if (this.Context != null)
                if (this.mWriteableBitmap == null)
                {
                    mWriteableBitmap = 
                        new WriteableBitmap(this.Context.m_options.width, this.Context.m_options.height, 96, 96, PixelFormats.Bgra32, null);

                    mContentImage.Source = mWriteableBitmap;
                }
        }

        private unsafe void Render()
        {
            if (this.Context != null)
                if (this.mWriteableBitmap != null)
                {
                    // Lock gives exclusive write access to the back buffer, which stays valid
                    // until Unlock.
                    this.mWriteableBitmap.Lock();

                    int w = this.mWriteableBitmap.PixelWidth;
                    int h = this.mWriteableBitmap.PixelHeight;
                    IntPtr buf = this.mWriteableBitmap.BackBuffer;

                    // The context writes into the raw buffer using the row stride and row count,
                    // since rows may be longer than width times 4.
                    this.Context.CopyToControl((byte*)buf.ToPointer(),
                        (uint)this.mWriteableBitmap.BackBufferStride,
                        (uint)this.mWriteableBitmap.PixelHeight);

                    Int32Rect rect = new Int32Rect(0, 0, w, h);
                    // Marking the whole bitmap dirty makes WPF show the new pixels after Unlock.
                    this.mWriteableBitmap.AddDirtyRect(rect);

                    this.mWriteableBitmap.Unlock();
                }

        }

        /// <summary>
        /// The cleanup.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            // Dispose(bool) does nothing here; subclasses can override it to free resources.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
