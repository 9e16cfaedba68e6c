/*
 * Pixelates one rectangle of an image. It shrinks the cropped region by blockSize, then redraws it
 * at the region's full size with nearest-neighbour scaling, which produces square blocks. It
 * returns only that region as a frozen Pbgra32 bitmap at 96 DPI.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Schnapp.Editor;

internal static class PixelateService
{
    public static BitmapSource CreatePixelatedCrop(BitmapSource source, Int32Rect region, int blockSize = 12)
    {
        // Keeps the crop inside the source. Example: in a 100 px wide image, X = 90 with Width =
        // 30 becomes Width = 10.
        region.X = Math.Clamp(region.X, 0, source.PixelWidth - 1);
        region.Y = Math.Clamp(region.Y, 0, source.PixelHeight - 1);
        region.Width  = Math.Clamp(region.Width,  1, source.PixelWidth  - region.X);
        region.Height = Math.Clamp(region.Height, 1, source.PixelHeight - region.Y);

        var cropped = new CroppedBitmap(source, region);
        // Example: a 50 px width with blockSize 12 shrinks to 4 px, so each pixel comes back as a
        // block about 12.5 px wide. The minimum of 1 turns tiny regions into one flat colour.
        int smallWidth = Math.Max(1, region.Width / blockSize);
        int smallHeight = Math.Max(1, region.Height / blockSize);
        var small = new TransformedBitmap(
            cropped,
            new ScaleTransform(
                smallWidth / (double)region.Width,
                smallHeight / (double)region.Height));

        var rtb = new RenderTargetBitmap(region.Width, region.Height, 96, 96, PixelFormats.Pbgra32);
        var visual = new DrawingVisual();
        using (var ctx = visual.RenderOpen())
        {
            // Nearest-neighbour scaling keeps hard block edges instead of blending neighbouring
            // pixels into a blur.
            RenderOptions.SetBitmapScalingMode(visual, BitmapScalingMode.NearestNeighbor);
            ctx.DrawImage(small, new Rect(0, 0, region.Width, region.Height));
        }
        rtb.Render(visual);
        rtb.Freeze();
        return rtb;
    }
}
