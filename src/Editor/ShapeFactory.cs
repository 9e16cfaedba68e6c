/*
 * Builds WPF elements for editor annotations: arrows drawn as a Path with a straight shaft and a
 * filled triangular head, and round numbered markers. CreateArrow gets its geometry from
 * BuildArrowGeometry and records the endpoints in the Path's Tag. That lets other code read the
 * endpoints back or rebuild the geometry with the same calculation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Schnapp.Editor;

internal static class ShapeFactory
{
    /// <summary>
    /// CreateArrow stores an instance in Path.Tag holding the endpoints used to build the arrow.
    /// </summary>
    internal sealed class ArrowGeometryTag
    {
        public Point Start;
        public Point End;
    }

    public static Geometry BuildArrowGeometry(Point start, Point end, double thickness)
    {
        GeometryGroup group = new();

        LineGeometry line = new(start, end);
        group.Children.Add(line);

        double angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
        // The head grows with thickness but stays within 10 to 26: thickness 2 gives 9, clamped to
        // 10; 4 gives 18; 8 gives 36, clamped to 26.
        double headLength = Math.Clamp(thickness * 4.5, 10.0, 26.0);
        // Each side of the head leaves the shaft at π/7, about 25.7°.
        const double headAngle = Math.PI / 7.0;

        // p1 and p2 step back from the tip along the shaft direction rotated by ±headAngle,
        // forming a triangle whose point is at end.
        Point p1 = new(
            end.X - headLength * Math.Cos(angle - headAngle),
            end.Y - headLength * Math.Sin(angle - headAngle));
        Point p2 = new(
            end.X - headLength * Math.Cos(angle + headAngle),
            end.Y - headLength * Math.Sin(angle + headAngle));

        StreamGeometry head = new();
        using (StreamGeometryContext ctx = head.Open())
        {
            // The figure is closed and filled, so Path.Fill paints the head solid.
            ctx.BeginFigure(p1, isFilled: true, isClosed: true);
            ctx.LineTo(end, isStroked: true, isSmoothJoin: true);
            ctx.LineTo(p2, isStroked: true, isSmoothJoin: true);
        }
        group.Children.Add(head);

        return group;
    }

    public static Path CreateArrow(Point start, Point end, Brush brush, double thickness)
    {
        // Stroke and Fill share one brush so the head and shaft match. Round caps and joins soften
        // the shaft ends and the head corners.
        Path path = new()
        {
            Data = BuildArrowGeometry(start, end, thickness),
            Stroke = brush,
            Fill = brush,
            StrokeThickness = thickness,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round,
            Tag = new ArrowGeometryTag { Start = start, End = end }
        };
        return path;
    }

    public static Grid CreateMarker(int number, Brush brush)
    {
        // The grid and ellipse share one 28×28 box, so the centered number sits in the middle of
        // the circle.
        Grid grid = new() { Width = 28, Height = 28 };

        grid.Children.Add(new Ellipse
        {
            Width = 28,
            Height = 28,
            Fill = brush,
            Effect = new DropShadowEffect
            {
                BlurRadius = 6,
                ShadowDepth = 1,
                Opacity = 0.35
            }
        });

        grid.Children.Add(new TextBlock
        {
            Text = number.ToString(),
            Foreground = Brushes.White,
            FontWeight = FontWeights.Bold,
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        });

        return grid;
    }
}
