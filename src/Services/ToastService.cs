using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Schnapp.Services;

internal static class ToastService
{
    /// <summary>
    /// Shows the message centred near the bottom of the owner without activating it, so the owner
    /// keeps the focus, and closes it after the given seconds.
    /// </summary>
    public static void Show(Window owner, string message, double seconds)
    {
        var toast = new Window
        {
            WindowStyle = WindowStyle.None,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            Topmost = true,
            ShowInTaskbar = false,
            ShowActivated = false,
            Focusable = false,
            IsHitTestVisible = false,
            ResizeMode = ResizeMode.NoResize,
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Content = new Border
            {
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 8, 14, 8),
                Background = new SolidColorBrush(Color.FromArgb(0xEE, 0x1C, 0x1F, 0x29)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x6E, 0xFF, 0x84, 0x52)),
                BorderThickness = new Thickness(1),
                Child = new TextBlock
                {
                    Text = message,
                    Foreground = Brushes.White,
                    FontSize = 13,
                    FontFamily = new FontFamily("Segoe UI"),
                    MaxWidth = 420,
                    TextWrapping = TextWrapping.Wrap
                }
            }
        };
        // Placed once measured, centred horizontally and 24 units above the owner's bottom edge.
        toast.Loaded += (_, _) =>
        {
            toast.Left = owner.Left + (owner.ActualWidth - toast.ActualWidth) / 2;
            toast.Top = owner.Top + owner.ActualHeight - toast.ActualHeight - 24;
        };
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            toast.Close();
        };
        toast.Show();
        timer.Start();
    }
}
