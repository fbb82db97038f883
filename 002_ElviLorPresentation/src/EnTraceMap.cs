using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Security;
using System.ComponentModel;
using System.Windows.Media;

namespace ElviLorPresentation
{
    /// <summary>
    /// Track-trace view that shows the chart image from its EnTraceMapContext. It is laid out like
    /// EnMiniMap, but it also attaches the render handler on Loaded and detaches it on Unloaded.
    /// </summary>
    public class EnTraceMap : ContentControl, IDisposable
    {
        public static DependencyProperty ContextProperty = DependencyProperty.Register("Context", typeof(EnTraceMapContext), typeof(EnTraceMap), new PropertyMetadata(new PropertyChangedCallback(onContextChanged)));

        /// <summary>
        /// Declared alongside the registered callback; the property metadata uses onContextChanged
        /// directly, not this field.
        /// </summary>
        public static PropertyChangedCallback onContextChangedHandler;

        private Image mContentImage;

        private WriteableBitmap mWriteableBitmap;

        private RoutedEventHandler OnUnloadedHandler;

        private RoutedEventHandler OnLoadedHandler;

        private ChartUpdatedHandler OnRenderHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="EnTraceMap"/> class.
        /// </summary>
        public EnTraceMap()
        {
            // Stretch.None shows the bitmap at its own pixel size, without scaling.
            mContentImage = new Image { Stretch = Stretch.None };
            this.Content = this.mContentImage;

            // The delegates are cached so that the same instances can be removed with -= later.
            this.OnUnloadedHandler = new RoutedEventHandler(OnUnloaded);
            this.OnLoadedHandler = new RoutedEventHandler(OnLoaded);
            this.OnRenderHandler = new ChartUpdatedHandler(OnRender);

            this.Loaded += OnLoadedHandler;
        }

        /// <summary>
        /// Gets or sets the trace map context.
        /// </summary>
        public EnTraceMapContext Context
        {
            get { return (EnTraceMapContext)this.GetValue(ContextProperty); }
            set { this.SetValue(ContextProperty, value); }
        }

        /// <summary>
        /// This is called when the DependencyProperty is set to a EnTraceMapContext.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public static void onContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves the ChartUpdated subscription and the IChartHandler registrations from the old
            // context to the new one. The old context is always released before the new one is set
            // up. This does nothing in design mode.
            if (DesignerProperties.GetIsInDesignMode(sender) == false)
                if (sender != null)
                {
                    EnTraceMap view = (EnTraceMap)sender;

                    if (e.OldValue != null)
                    {
                        // Unbind Event
                        EnTraceMapContext ctx = (EnTraceMapContext)e.OldValue;
                        ctx.ChartUpdated -= view.OnRenderHandler;

                        // Removing Handlers
                        foreach (IChartHandler handler in ctx.Handlers)
                            handler.Release(view);
                    }

                    if (e.NewValue != null)
                    {
                        // Bind Event
                        EnTraceMapContext ctx = (EnTraceMapContext)e.NewValue;
                        ctx.ChartUpdated += view.OnRenderHandler;

                        // Adding Handlers
                        foreach (IChartHandler handler in ctx.Handlers)
                            handler.Init(view);
                    }
                }
        }

        /// <summary>
        /// Triggered when the control becomes visible for the first time. Good for setting up event handlers that were cleaned up when we unloaded.
        /// </summary>
        /// <param name="sender"> The sender.</param>
        /// <param name="e"> The e.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Sets up the bitmap, then subscribes to the current Context. Both steps need Context
            // to be set before Loaded fires; otherwise nothing is attached here.
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                this.OnInitialize();

                if(Context != null)
                {
                    this.Unloaded += OnUnloadedHandler;

                    // This adds a subscription to the one that onContextChanged adds. Each +=
                    // registers another call to OnRender, so a single update can copy the frame
                    // more than once.
                    Context.ChartUpdated += OnRenderHandler;
                }
            }
        }

        /// <summary>
        /// Triggered to clean up event handlers once we are removed from the visual tree.
        /// </summary>
        /// <param name="sender"> The sender.</param>
        /// <param name="e"> The e.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Removes one render subscription and the Unloaded hook. This has no effect when
            // Context is null at unload time.
            if (Context != null)
            {
                Context.ChartUpdated -= OnRenderHandler;
                this.Unloaded -= OnUnloadedHandler;
            }

        }

        private void OnRender(object sender, EventArgs e)
        {
            this.Render();
        }

        /// <summary>
        /// This does the initial control setup.
        /// </summary>
        private void OnInitialize()
        {
            // Creates the bitmap only once, with a size taken from the context's m_options. Later
            // changes to those options do not resize an existing bitmap.
            if (this.Context != null)
                if (this.mWriteableBitmap == null)
                {
                    this.mWriteableBitmap = new WriteableBitmap(this.Context.m_options.width, this.Context.m_options.height, 96, 96, PixelFormats.Bgra32, null);
                    this.mContentImage.Source = this.mWriteableBitmap;
                }
        }

        /// <summary>
        /// This is called for force a repaint.
        /// </summary>
        private unsafe void Render()
        {
            // Skips the frame while there is no context or bitmap. Lock/Unlock guard the back
            // buffer while the native side writes into it.
            if (this.Context != null)
                if (this.mWriteableBitmap != null)
                {
                    this.mWriteableBitmap.Lock();

                    int w = this.mWriteableBitmap.PixelWidth;
                    int h = this.mWriteableBitmap.PixelHeight;

                    // The native copy is given the row stride in bytes and the pixel height, which
                    // bounds how much of the buffer it may write.
                    this.Context.CopyToControl((byte*)this.mWriteableBitmap.BackBuffer.ToPointer(),
                        (uint)this.mWriteableBitmap.BackBufferStride,
                        (uint)this.mWriteableBitmap.PixelHeight);

                    Int32Rect rect = new Int32Rect(0, 0, w, h);
                    // The whole bitmap is marked dirty, so the full frame is presented after
                    // Unlock.
                    this.mWriteableBitmap.AddDirtyRect(rect);

                    this.mWriteableBitmap.Unlock();
                }

        }

        #region Dispose and Destructors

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
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
