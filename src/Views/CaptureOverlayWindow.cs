using System;
using System.Drawing.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Schnapp.Interop;
using Schnapp.Services;
using Rectangle = System.Drawing.Rectangle;

namespace Schnapp.Views
{
    /// <summary>
    /// Shows the frozen capture of one monitor. Dragging selects a region; without a drag the
    /// window under the cursor is outlined, and a click takes it. Esc cancels.
    /// All rectangles are kept in physical screen pixels, which PointToScreen gives.
    /// </summary>
    internal sealed class CaptureOverlayWindow : Window
    {
        private readonly MonitorInfo _monitor;
        private readonly BitmapSource _capture;
        private readonly WindowSnapService _snap = new();
        private readonly Canvas _canvas = new();
        private readonly System.Windows.Shapes.Rectangle _frame;
        private bool _isDragging;
        private System.Drawing.Point _dragStart;
        private Rectangle? _region;

        /// <summary>The chosen region cropped from the capture, or null when cancelled.</summary>
        public BitmapSource? Result { get; private set; }

        public CaptureOverlayWindow(MonitorInfo monitor)
        {
            _monitor = monitor;
            _capture = CaptureScreen(monitor.Bounds);

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = monitor.Bounds.Left / monitor.DpiScale;
            Top = monitor.Bounds.Top / monitor.DpiScale;
            Width = monitor.Bounds.Width / monitor.DpiScale;
            Height = monitor.Bounds.Height / monitor.DpiScale;
            // Maximized, the borderless window covers exactly the monitor it was placed on.
            WindowState = WindowState.Maximized;
            Cursor = Cursors.Cross;

            _frame = new System.Windows.Shapes.Rectangle
            {
                Stroke = new SolidColorBrush(Color.FromRgb(0xFF, 0x84, 0x52)),
                StrokeThickness = 2,
                Fill = new SolidColorBrush(Color.FromArgb(0x28, 0xFF, 0x84, 0x52)),
                Visibility = Visibility.Collapsed
            };
            _canvas.Children.Add(_frame);
            var root = new Grid();
            root.Children.Add(new Image { Source = _capture, Stretch = Stretch.Fill });
            root.Children.Add(_canvas);
            Content = root;

            SourceInitialized += (_, _) => _snap.IgnoreWindow(new WindowInteropHelper(this).Handle);
            Loaded += (_, _) =>
            {
                _snap.Refresh();
                Activate();
            };
            MouseLeftButtonDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseLeftButtonUp += OnMouseUp;
            KeyDown += (_, e) =>
            {
                if (e.Key == Key.Escape) Close();
            };
        }

        private static BitmapSource CaptureScreen(Rectangle bounds)
        {
            using var bitmap = new System.Drawing.Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
            }
            var data = bitmap.LockBits(new Rectangle(0, 0, bounds.Width, bounds.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var source = BitmapSource.Create(bounds.Width, bounds.Height, 96, 96, PixelFormats.Bgra32, null,
                    data.Scan0, data.Stride * bounds.Height, data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        private System.Drawing.Point ScreenPoint(MouseEventArgs e)
        {
            var p = PointToScreen(e.GetPosition(this));
            return new System.Drawing.Point((int)p.X, (int)p.Y);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;
            _dragStart = ScreenPoint(e);
            _region = _snap.FindWindowAt(_dragStart);
            CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            var p = ScreenPoint(e);
            if (_isDragging && (Math.Abs(p.X - _dragStart.X) > 3 || Math.Abs(p.Y - _dragStart.Y) > 3))
            {
                _region = Rectangle.FromLTRB(Math.Min(p.X, _dragStart.X), Math.Min(p.Y, _dragStart.Y),
                    Math.Max(p.X, _dragStart.X), Math.Max(p.Y, _dragStart.Y));
            }
            else if (!_isDragging)
            {
                _region = _snap.FindWindowAt(p);
            }
            ShowFrame();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging) return;
            _isDragging = false;
            ReleaseMouseCapture();
            if (_region is not Rectangle region) return;

            region.Intersect(_monitor.Bounds);
            if (region.Width < 1 || region.Height < 1) return;
            region.Offset(-_monitor.Bounds.Left, -_monitor.Bounds.Top);
            var cropped = new CroppedBitmap(_capture, new Int32Rect(region.X, region.Y, region.Width, region.Height));
            cropped.Freeze();
            Result = cropped;
            Close();
        }

        private void ShowFrame()
        {
            if (_region is not Rectangle r)
            {
                _frame.Visibility = Visibility.Collapsed;
                return;
            }
            var topLeft = PointFromScreen(new Point(r.Left, r.Top));
            var bottomRight = PointFromScreen(new Point(r.Right, r.Bottom));
            Canvas.SetLeft(_frame, topLeft.X);
            Canvas.SetTop(_frame, topLeft.Y);
            _frame.Width = Math.Max(0, bottomRight.X - topLeft.X);
            _frame.Height = Math.Max(0, bottomRight.Y - topLeft.Y);
            _frame.Visibility = Visibility.Visible;
        }
    }
}
