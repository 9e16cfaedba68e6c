/*
 * Builds small vector icons as WPF Canvas objects, each a new 20×20 canvas holding shapes stroked
 * or filled with the caller's brush. Every public method calls Base for a fresh canvas, adds
 * shapes through Add, and returns it. Nothing is cached, so each call yields a separate element
 * tree, and a WPF element can have only one parent. Line, Polyline and Path place themselves by
 * their own coordinates. Rectangle, Ellipse and TextBlock have none, so a left/top Margin
 * positions them inside the Canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Schnapp.Editor;

/// <summary>
/// Hand-rolled stroke icons on a 20×20 canvas, all drawn in the brush passed in.
/// </summary>
internal static class Icons
{
    /// <summary>
    /// The fixed 20×20 size is only the layout size; Canvas does not clip by default, so a shape
    /// reaching past 20 would still draw outside the icon.
    /// </summary>
    private static Canvas Base() => new() { Width = 20, Height = 20 };

    /// <summary>
    /// Children paint in the order added, so later shapes draw on top of earlier ones.
    /// </summary>
    private static void Add(Canvas c, UIElement e) => c.Children.Add(e);

    public static Canvas Arrow(Brush b) { var c = Base();
        // The shaft runs from the lower left (4,16) to the upper right (15,5); the polyline below
        // draws the head as a corner whose vertex is that same tip.
        Add(c, new Line { X1 = 4, Y1 = 16, X2 = 15, Y2 = 5, Stroke = b, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        Add(c, new Polyline { Points = new PointCollection { new Point(9, 5), new Point(15, 5), new Point(15, 11) }, Stroke = b, StrokeThickness = 1.8, StrokeLineJoin = PenLineJoin.Round, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        return c; }

    public static Canvas Shapes(Brush b) { var c = Base();
        // The square spans x 2–11 and the circle x 9–18, so the two outlines overlap; a
        // Transparent fill, unlike no fill, also makes the interior hit-testable.
        Add(c, new Rectangle { Width = 9, Height = 9, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, Margin = new Thickness(2, 4, 0, 0) });
        Add(c, new Ellipse { Width = 9, Height = 9, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, Margin = new Thickness(9, 8, 0, 0) });
        return c; }

    public static Canvas Freehand(Brush b) { var c = Base();
        // A zigzag through five points, with round joins so the corners stay soft.
        Add(c, new Polyline { Points = new PointCollection { new Point(3, 15), new Point(7, 6), new Point(11, 12), new Point(15, 5), new Point(18, 9) },
            Stroke = b, StrokeThickness = 1.8, StrokeLineJoin = PenLineJoin.Round, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        return c; }

    public static Canvas TextTool(Brush b) { var c = Base();
        // No FontFamily is set, so the glyph's size and position depend on the inherited default
        // font; only the left offset of 4 is fixed.
        Add(c, new TextBlock { Text = "A", FontSize = 15, FontWeight = FontWeights.Bold, Foreground = b, Margin = new Thickness(4, 0, 0, 0) });
        return c; }

    public static Canvas Highlighter(Brush b) { var c = Base();
        // The same rectangle is drawn twice: first as a fill at 40% opacity, then below as a
        // full-opacity outline, so the border stays solid over the faded body.
        Add(c, new Rectangle { Width = 16, Height = 7, RadiusX = 1, RadiusY = 1, Fill = b, Opacity = 0.4, Margin = new Thickness(2, 8, 0, 0) });
        Add(c, new Rectangle { Width = 16, Height = 7, RadiusX = 1, RadiusY = 1, Stroke = b, StrokeThickness = 1.3, Fill = Brushes.Transparent, Margin = new Thickness(2, 8, 0, 0) });
        return c; }

    public static Canvas Pixelate(Brush b) { var c = Base();
        // Offsets 2 and 9 with width 7 make neighbouring squares share an edge at 9, giving a 2×2
        // grid spanning 2–16.
        foreach (var p in new[] { (2d, 2d), (9d, 2d), (2d, 9d), (9d, 9d) })
            Add(c, new Rectangle { Width = 7, Height = 7, Stroke = b, StrokeThickness = 1.4, Fill = Brushes.Transparent, Margin = new Thickness(p.Item1, p.Item2, 0, 0) });
        return c; }

    public static Canvas Marker(Brush b) { var c = Base();
        // The circle spans 2–18, centred at (10,10), and the digit is nudged into its middle.
        Add(c, new Ellipse { Width = 16, Height = 16, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, Margin = new Thickness(2, 2, 0, 0) });
        Add(c, new TextBlock { Text = "3", FontSize = 10, FontWeight = FontWeights.Bold, Foreground = b, Margin = new Thickness(7, 4, 0, 0) });
        return c; }

    public static Canvas Undo(Brush b) { var c = Base();
        // "M 6 3 L 6 7 L 10 7" draws the arrowhead corner at (6,7); the second M restarts at that
        // point for two cubic curves that swing right and return to (6,15).
        Add(c, new System.Windows.Shapes.Path { Stroke = b, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
            Data = Geometry.Parse("M 6 3 L 6 7 L 10 7 M 6 7 C 9 3 16 4 17 10 C 18 16 11 19 6 15") });
        return c; }

    public static Canvas Redo(Brush b) { var c = Base();
        // This mirrors Undo about x = 10: each x becomes 20 − x, so 6→14, 16→4 and 18→2, while
        // every y is unchanged.
        Add(c, new System.Windows.Shapes.Path { Stroke = b, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
            Data = Geometry.Parse("M 14 3 L 14 7 L 10 7 M 14 7 C 11 3 4 4 3 10 C 2 16 9 19 14 15") });
        return c; }

    public static Canvas TextCopy(Brush b) { var c = Base();
        // The page spans 3–17 by 2–18; the three text lines sit at y 7, 11 and 15, and the last
        // one stops at 11 to look like a short final line.
        Add(c, new Rectangle { Width = 14, Height = 16, RadiusX = 2, RadiusY = 2, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, Margin = new Thickness(3, 2, 0, 0) });
        Add(c, new Line { X1 = 6, Y1 = 7, X2 = 15, Y2 = 7, Stroke = b, StrokeThickness = 1.4, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        Add(c, new Line { X1 = 6, Y1 = 11, X2 = 15, Y2 = 11, Stroke = b, StrokeThickness = 1.4, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        Add(c, new Line { X1 = 6, Y1 = 15, X2 = 11, Y2 = 15, Stroke = b, StrokeThickness = 1.4, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        return c; }

    public static Canvas Redaction(Brush b) { var c = Base();
        Add(c, new Rectangle { Width = 16, Height = 12, RadiusX = 2, RadiusY = 2, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, Margin = new Thickness(2, 4, 0, 0) });
        // The 2-high bar covers y 9–11, centred on the box's vertical middle at 10 (box 4–16).
        Add(c, new Rectangle { Width = 10, Height = 2, Fill = b, Margin = new Thickness(5, 9, 0, 0) });
        return c; }

    public static Canvas Frame(Brush b) { var c = Base();
        // Both squares are centred on (10,10): the outer spans 2–18 and the inner 6–14.
        Add(c, new Rectangle { Width = 16, Height = 16, Stroke = b, StrokeThickness = 1.6, RadiusX = 3, RadiusY = 3, Fill = Brushes.Transparent, Margin = new Thickness(2, 2, 0, 0) });
        Add(c, new Rectangle { Width = 8, Height = 8, Stroke = b, StrokeThickness = 1.4, Fill = Brushes.Transparent, Margin = new Thickness(6, 6, 0, 0) });
        return c; }

    public static Canvas Pin(Brush b) { var c = Base();
        Add(c, new Ellipse { Width = 10, Height = 10, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, Margin = new Thickness(5, 2, 0, 0) });
        // The head circle spans y 2–12, so a stem starting at 11 tucks just inside its bottom edge
        // at x = 10.
        Add(c, new Line { X1 = 10, Y1 = 11, X2 = 10, Y2 = 18, Stroke = b, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        return c; }

    public static Canvas Copy(Brush b) { var c = Base();
        // The two squares are offset by 5 each way; both are unfilled, so their outlines show
        // through one another whatever the draw order.
        Add(c, new Rectangle { Width = 11, Height = 11, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, Margin = new Thickness(2, 7, 0, 0) });
        Add(c, new Rectangle { Width = 11, Height = 11, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, Margin = new Thickness(7, 2, 0, 0) });
        return c; }

    public static Canvas Save(Brush b) { var c = Base();
        Add(c, new Rectangle { Width = 14, Height = 14, Stroke = b, StrokeThickness = 1.6, Fill = Brushes.Transparent, RadiusX = 1.5, RadiusY = 1.5, Margin = new Thickness(3, 3, 0, 0) });
        // The filled tab, 6 wide at x 7–13, hangs from the body's top edge at y 3.
        Add(c, new Rectangle { Width = 6, Height = 5, Fill = b, Margin = new Thickness(7, 3, 0, 0) });
        return c; }

    public static Canvas DragHandle(Brush b) { var c = Base();
        // Three rows by two columns gives six dots at x 6 and 13 and y 4, 10 and 16; the lowest
        // ends at 19.
        for (int r = 0; r < 3; r++) for (int k = 0; k < 2; k++)
            Add(c, new Ellipse { Width = 3, Height = 3, Fill = b, Margin = new Thickness(6 + k * 7, 4 + r * 6, 0, 0) });
        return c; }

    public static Canvas Select(Brush b) { var c = Base();
        // Dash lengths are multiples of the stroke thickness, so 2.5 on and 2 off become 4 and 3.2
        // units at thickness 1.6.
        Add(c, new Rectangle { Width = 14, Height = 14, Stroke = b, StrokeThickness = 1.6, StrokeDashArray = new DoubleCollection { 2.5, 2 }, Fill = Brushes.Transparent, Margin = new Thickness(3, 3, 0, 0) });
        Add(c, new Line { X1 = 12, Y1 = 12, X2 = 18, Y2 = 18, Stroke = b, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        return c; }

    public static Canvas Close(Brush b) { var c = Base();
        // The two diagonals cross at the centre (10,10).
        Add(c, new Line { X1 = 4, Y1 = 4, X2 = 16, Y2 = 16, Stroke = b, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        Add(c, new Line { X1 = 16, Y1 = 4, X2 = 4, Y2 = 16, Stroke = b, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round });
        return c; }

    public static Canvas Crop(Brush b) { var c = Base();
        // Each M starts a separate figure, so the two L-shaped brackets, (5,2)→(5,15)→(18,15) and
        // (2,5)→(15,5)→(15,18), never join.
        Add(c, new System.Windows.Shapes.Path { Stroke = b, StrokeThickness = 1.8, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
            Data = Geometry.Parse("M 5 2 L 5 15 L 18 15 M 2 5 L 15 5 L 15 18") });
        return c; }
}
