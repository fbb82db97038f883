/*
 * Displays a native chart inside a WPF content control. The constructor builds the Image content
 * and the handler delegates, outside design mode only. Setting Context moves the render
 * subscription and the context's handlers from the old context to the new one and sizes the chart.
 * Each ChartUpdated event calls Render, which copies the context's pixels into the bitmap's back
 * buffer. Size changes are debounced through a DispatcherTimer before sizeChange runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElviLorPresentation
{
    public partial class ElviLor : System.Windows.Controls.ContentControl
    {
        public static DependencyProperty ContextProperty = DependencyProperty.Register("Context", typeof(ElviLorContext), typeof(ElviLor), new PropertyMetadata(onContextChanged));
        public static PropertyChangedCallback onContextChangedHandler;

        public ElviLor()
        {
            mResizePending = false;
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                mContentImage = new Image();
                // Stretch.None shows the bitmap at its own size instead of scaling it to the
                // control.
                mContentImage.Stretch = Stretch.None;
                Content = mContentImage;

                OnUnloadedHandler = new RoutedEventHandler(onUnloaded);
                OnLoadedHandler = new RoutedEventHandler(onLoaded);
                OnSizeChangedHandler = new SizeChangedEventHandler(onSizeChanged);
                OnChartUpdatedHandler = new ChartUpdatedHandler(onRender);

                DependencyPropertyDescriptor horizontalProp = DependencyPropertyDescriptor.FromProperty(Control.HorizontalContentAlignmentProperty, this.GetType());
                // The listener is registered before the value is set, so setting Stretch counts as
                // a change and calls sizeChange whenever the previous alignment differed.
                horizontalProp.AddValueChanged(this, onContentAlignmentChanged);
                horizontalProp.SetValue(this, HorizontalAlignment.Stretch);

                DependencyPropertyDescriptor verticalProp = DependencyPropertyDescriptor.FromProperty(Control.VerticalContentAlignmentProperty, this.GetType());
                verticalProp.AddValueChanged(this, onContentAlignmentChanged);
                verticalProp.SetValue(this, VerticalAlignment.Stretch);

                // Only Loaded is hooked here; SizeChanged and Unloaded are attached in onLoaded,
                // so resizing is ignored until the control has loaded.
                Loaded += OnLoadedHandler;

                mResizeTimer = new System.Windows.Threading.DispatcherTimer();
                mResizeTimer.Interval = TimeSpan.FromMilliseconds(1000);
                mResizeTimer.Tick += OnResizeTimer;
            }
        }

        public ElviLorContext Context
        {
            get
            {
                return (ElviLorContext)GetValue(ContextProperty);
            }
            set
            {
                SetValue(ContextProperty, value);
            }
        }

        /// <summary>
        /// The old context is detached first (ChartUpdated, then each handler's Release), then the
        /// new one is attached, so a chart never renders for two contexts at once.
        /// </summary>
        public static void onContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(sender) && sender != null)
            {
                ElviLor chart = (ElviLor)sender;
                if (e.OldValue != null)
                {
                    ElviLorContext oldContext = (ElviLorContext)e.OldValue;
                    oldContext.ChartUpdated -= chart.OnChartUpdatedHandler;
                }

                if (e.OldValue != null)
                {
                    ElviLorContext oldContext = (ElviLorContext)e.OldValue;
                    foreach (var handler in oldContext.Handlers)
                    {
                        handler.Release(chart);
                    }
                }

                if (e.NewValue != null)
                {
                    ElviLorContext newContext = (ElviLorContext)e.NewValue;
                    newContext.ChartUpdated += chart.OnChartUpdatedHandler;

                    foreach (var handler in newContext.Handlers)
                    {
                        handler.Init(chart);
                    }

                    // Update size
                    int width = newContext.Width != 0 ? newContext.Width : (int)chart.ActualWidth;
                    // A zero context size falls back to the control's size truncated to int: for
                    // example, Width 0 with an ActualWidth of 812.6 gives 812.
                    int height = newContext.Height != 0 ? newContext.Height : (int)chart.ActualHeight;

                    newContext.SetChartSize(width, height);
                }
            }
        }

        /// <summary>
        /// In milliseconds; the default is 1000. With a value of 0, onSizeChanged resizes at once
        /// instead of starting the timer.
        /// </summary>
        public double ResizeInterval
        {
            get
            {
                return mResizeTimer.Interval.TotalMilliseconds;
            }
            set
            {
                mResizeTimer.Interval = TimeSpan.FromMilliseconds(value);
            }
        }

        /// <summary>
        /// Dereferences mWriteableBitmap without a null check, so it must exist before Context
        /// raises ChartUpdated. The whole bitmap is marked dirty. Unlock comes before the Source
        /// change, and Source is assigned only when the copy reports a refresh and the bitmap is
        /// not already shown.
        /// </summary>
        public void Render()
        {
            if (this.Context != null)
            {
                // Request exclusive access to backbuffer
                mWriteableBitmap.Lock();
                unsafe
                {
                    bool refresh = Context.CopyToControl((byte*)mWriteableBitmap.BackBuffer.ToPointer(), (uint)mWriteableBitmap.BackBufferStride, (uint)mWriteableBitmap.PixelHeight);

                    Int32Rect dirtyRect = new Int32Rect(0, 0, (int)mWriteableBitmap.Width, (int)mWriteableBitmap.Height);
                    mWriteableBitmap.AddDirtyRect(dirtyRect);
                    mWriteableBitmap.Unlock();

                    if (refresh)
                    {
                        if (mContentImage.Source != mWriteableBitmap)
                        {
                            mContentImage.Source = mWriteableBitmap;
                        }
                    }
                }
            }
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                sizeChange();
                SizeChanged += OnSizeChangedHandler;            
                Unloaded += OnUnloadedHandler;            
            }
        }

        /// <summary>
        /// Loaded stays subscribed, so loading the control again runs sizeChange and reattaches
        /// both handlers.
        /// </summary>
        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= OnUnloadedHandler;
            SizeChanged -= OnSizeChangedHandler;
        }

        /// <summary>
        /// Each event only sets the pending flag and starts the timer if it is idle, so a drag that
        /// fires many events triggers one sizeChange per tick.
        /// </summary>
        private void onSizeChanged(object sender, SizeChangedEventArgs e)
        {
            mResizePending = true;
            if (ResizeInterval <= 0)
            {
                sizeChange();
            }
            else
            {
                if (!mResizeTimer.IsEnabled)
                {
                    mResizeTimer.Start();
                }
            }
        }

        private void onContentAlignmentChanged(object sender, EventArgs e)
        {
            sizeChange();
        }

        private void onRender(object sender, EventArgs e)
        {
            Render();
        }

        /// <summary>
        /// A tick with pending work resizes and keeps the timer running; the next tick with nothing
        /// pending stops it. For example, resizing only in the first second gives a resize at 1000
        /// ms and a stop at 2000 ms.
        /// </summary>
        private void OnResizeTimer(object sender, EventArgs e)
        {
            if (!mResizePending)
            {
                mResizeTimer.Stop();
            }
            else
            {
                mResizePending = false;
                sizeChange();
            }
        }
    }
}
