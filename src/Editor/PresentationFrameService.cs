/*
 * Renders an image onto a larger canvas with a warm-to-dark gradient background. The image is
 * drawn as a rounded, shadowed copy offset by the padding on each side. A Grid holding both
 * rectangles is laid out off-screen, then rendered into a frozen Pbgra32 bitmap at 96 DPI.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Schnapp.Editor;

/// <summary>Zeichnet das Bild auf einen dunklen Schreibtisch-Verlauf
/// mit Schatten, Rundung und Padding.</summary>
internal static class PresentationFrameService
{
    public static BitmapSource ApplyFrame(BitmapSource source, int padding = 48, double cornerRadius = 14)
    {
        // Padding is added on both sides. Example: an 800×600 image with padding 48 gives an
        // 896×696 result.
        double w = source.PixelWidth + padding * 2;
        double h = source.PixelHeight + padding * 2;

        var grid = new Grid { Width = w, Height = h };

        // 1) Hintergrund: warmer Verlauf.
        var bg = new System.Windows.Shapes.Rectangle { Width = w, Height = h };
        // The gradient runs at 60 degrees from the brown first colour to the near-black second
        // colour.
        bg.Fill = new LinearGradientBrush(
            System.Windows.Media.Color.FromRgb(58, 46, 40),
            System.Windows.Media.Color.FromRgb(20, 22, 29),
            60);
        grid.Children.Add(bg);

        // 2) Bild mit Schatten + abgerundetem Clip.
        var img = new System.Windows.Shapes.Rectangle
        {
            Width = source.PixelWidth,
            Height = source.PixelHeight,
            RadiusX = cornerRadius,
            RadiusY = cornerRadius,
            Fill = new ImageBrush(source) { Stretch = Stretch.Fill },
            Margin = new Thickness(padding, padding, 0, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Effect = new DropShadowEffect
            {
                Color = System.Windows.Media.Colors.Black,
                BlurRadius = 28,
                ShadowDepth = 8,
                Opacity = 0.45,
                Direction = 270
            },
        };
        // Left/Top alignment plus the padding margin puts the image exactly at (padding, padding).
        // Direction 270 with depth 8 places the shadow below it.
        grid.Children.Add(img);

        // 3) Rendern.
        grid.Measure(new System.Windows.Size(w, h));
        // The grid is never shown in a window, so Measure, Arrange and UpdateLayout must run by
        // hand before Render, or its children have no size.
        grid.Arrange(new Rect(0, 0, w, h));
        grid.UpdateLayout();

        // The cast truncates the size, which matches w and h here because both come from integer
        // sums.
        var rtb = new RenderTargetBitmap((int)w, (int)h, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(grid);
        rtb.Freeze();
        return rtb;
    }
}
