/*
 * Shows a screenshot at its true size with a transparent canvas on top, where mouse input creates
 * annotation elements: arrows, boxes, ellipses, freehand and highlighter strokes, text, numbered
 * markers and pixelated crops. A mouse-down picks the action from CurrentTool, mouse moves reshape
 * a live element, and mouse-up either discards that element or commits it. Every committed element
 * goes into an ordered history list, which Undo, Redo, delete, marker numbering and selection
 * hit-testing all share, and each change is announced through HistoryChanged. RenderComposite
 * flattens the base bitmap and the overlay into one bitmap at the capture's pixel size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Schnapp.Editor;

/// <summary>
/// Zeichenfläche: Basisbild des Screenshots + sichtbarer Overlay-Layer mit editierbaren
/// WPF-Elementen. Im Composite wird der Overlay per VisualBrush über das Basisbild gelegt.
/// </summary>
internal sealed class AnnotationCanvas : Grid
{
    private readonly Image _baseImage;
    private readonly Canvas _overlay;
    /// <summary>
    /// Holds committed elements in creation order. The last entry is what Undo removes, and marker
    /// numbers follow this order.
    /// </summary>
    private readonly List<UIElement> _elements = new();
    /// <summary>
    /// Holds elements taken off by Undo or DeleteSelected. Redo pops from here, and any new commit
    /// empties it.
    /// </summary>
    private readonly Stack<UIElement> _redoStack = new();
    /// <summary>
    /// Kept in physical pixels; pixelation crops and the export both read from it directly.
    /// </summary>
    private BitmapSource _baseBitmap = null!;
    /// <summary>
    /// Physical pixels per DIP. For example, 1.5 maps a capture 3000 pixels wide to 2000 DIPs.
    /// </summary>
    private double _dpiScale = 1.0;

    // Zeichen-Zustand
    private bool _isDrawing;
    /// <summary>
    /// Stored in overlay DIPs; it anchors box and arrow shapes and is the first point of a stroke.
    /// </summary>
    private Point _dragStart;
    /// <summary>
    /// The element being drawn between mouse-down and mouse-up. It is already in the overlay but
    /// not yet in the history, so FindTrackedElement cannot select it.
    /// </summary>
    private UIElement? _liveElement;
    /// <summary>
    /// Points to the same object as _liveElement for freehand and highlighter strokes, kept typed
    /// so points can be appended.
    /// </summary>
    private Polyline? _livePolyline;
    /// <summary>
    /// The open text editor; it stays out of the history until FinishActiveTextBox turns it into a
    /// TextBlock.
    /// </summary>
    private TextBox? _activeTextBox;
    private UIElement? _selectedElement;  // aktuell markiertes Element
    private bool _isDraggingElement;
    /// <summary>
    /// The previous pointer position during a drag; each move shifts the element only by the
    /// difference since this point.
    /// </summary>
    private Point _lastDragPoint;

    /// <summary>Visuell hervorgehobenes Element (Glow), damit der Nutzer weiß,
    /// dass ein Element angefasst/gelöscht wird.</summary>
    private static readonly DropShadowEffect SelectionGlow = new()
    {
        Color = Color.FromRgb(232, 56, 74),
        ShadowDepth = 0,
        BlurRadius = 14,
        Opacity = 0.95
    };

    /// <summary>
    /// Takes the capture in physical pixels and the DPI scale of its monitor; image and overlay
    /// are sized pixels / scale in DIPs, so the capture shows at its real size.
    /// </summary>
    public AnnotationCanvas(BitmapSource bitmap, double dpiScale)
    {
        _baseBitmap = bitmap;
        _dpiScale = dpiScale;
        // For example, 3000×1500 pixels at scale 1.5 give a 2000×1000 DIP image and overlay. Both
        // sit in the same grid cell, so they cover each other exactly.
        double width = bitmap.PixelWidth / dpiScale, height = bitmap.PixelHeight / dpiScale;
        _baseImage = new Image { Source = bitmap, Width = width, Height = height, Stretch = Stretch.Fill };
        // The transparent background makes the empty overlay hit-testable, so drawing starts anywhere.
        _overlay = new Canvas { Width = width, Height = height, Background = Brushes.Transparent, ClipToBounds = true };
        Children.Add(_baseImage);
        Children.Add(_overlay);
        // The handlers are attached to the overlay rather than the grid, so
        // e.GetPosition(_overlay) gives points in the same space as the annotations.
        _overlay.MouseLeftButtonDown += OnMouseDown;
        _overlay.MouseMove += OnMouseMove;
        _overlay.MouseLeftButtonUp += OnMouseUp;
        _overlay.MouseRightButtonDown += OnDeleteRequested;
    }

    public ToolMode CurrentTool
    {
        get => _currentTool;
        set
        {
            _currentTool = value;
            // Leaving select mode removes the glow, so no element looks selected while another
            // tool is active.
            if (value != ToolMode.Select) SelectElement(null);
        }
    }

    private ToolMode _currentTool = ToolMode.Arrow;

    public Color CurrentColor { get; set; } = Color.FromRgb(232, 90, 42);
    public double StrokeThickness { get; set; } = 4;
    public bool FillEnabled { get; set; }

    public event Action? HistoryChanged;

    /// <summary>Rendert Basis + Overlay zu einem zusammengesetzten Bild.</summary>
    public BitmapSource RenderComposite()
    {
        // Selektions-Glow nur im interaktiven Editor als Feedback — nicht ins Export-Bild
        // rendern (WYSIWYG: was exportiert wird, ist auch visuell das fertige Annotat).
        bool selectedBefore = _selectedElement is not null;
        // The glow is taken off before rendering and put back on the same element after the
        // render.
        if (selectedBefore) _selectedElement!.Effect = null;
        int w = _baseBitmap.PixelWidth, h = _baseBitmap.PixelHeight;
        // At 96 DPI one drawing unit equals one output pixel, so the base image is drawn at its
        // exact pixel size.
        var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);

        // The overlay is measured in DIPs, and scaling by pixels divided by DIP width maps it onto
        // the pixels, for example 3000 / 2000 = 1.5. Math.Max keeps the divisor nonzero while
        // ActualWidth is still 0 before layout.
        double scaleX = w / Math.Max(_overlay.ActualWidth, 1);
        double scaleY = h / Math.Max(_overlay.ActualHeight, 1);

        var drawing = new DrawingVisual();
        using (var dc = drawing.RenderOpen())
        {
            dc.DrawImage(_baseBitmap, new Rect(0, 0, w, h));
            dc.PushTransform(new ScaleTransform(scaleX, scaleY));
            // The VisualBrush paints the live overlay. Its absolute viewbox covers exactly the
            // overlay's DIP area, so the brush is not fitted to the bounds of its content.
            var brush = new VisualBrush(_overlay)
            {
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, _overlay.ActualWidth, _overlay.ActualHeight),
            };
            dc.DrawRectangle(brush, null, new Rect(0, 0, _overlay.ActualWidth, _overlay.ActualHeight));
            dc.Pop();
        }
        rtb.Render(drawing);
        // Freezing makes the result read-only, which also lets it be used from other threads.
        rtb.Freeze();
        if (selectedBefore) _selectedElement!.Effect = SelectionGlow;
        return rtb;
    }

    /// <summary>
    /// For example, (100, 50) DIPs at scale 1.5 give pixel (150, 75).
    /// </summary>
    private Point ToImagePixels(Point canvasDip) => new(canvasDip.X * _dpiScale, canvasDip.Y * _dpiScale);

    #region Zeichnen

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (CurrentTool == ToolMode.None) return;
        // A pending text box is committed first, so a click finishes typing before the next action
        // starts.
        FinishActiveTextBox(commit: true);

        _dragStart = e.GetPosition(_overlay);

        if (CurrentTool == ToolMode.Select)
        {
            // e.OriginalSource can be an inner part of an element, and FindTrackedElement climbs
            // up to the history entry. A click on empty space returns null and clears the
            // selection.
            var hit = FindTrackedElement(e.OriginalSource as DependencyObject);
            SelectElement(hit);
            // A pixelated crop shows the image region under its original place, so it can be
            // selected here but is never dragged.
            if (hit is not null && !IsPixelation(hit))
            {
                _isDraggingElement = true;
                _lastDragPoint = _dragStart;
                // Capturing the mouse keeps move and up events arriving when the pointer leaves
                // the overlay.
                Mouse.Capture(_overlay);
            }
            return;
        }

        if (CurrentTool == ToolMode.Text)
        {
            StartTextInput(_dragStart);
            return;
        }

        if (CurrentTool == ToolMode.Marker)
        {
            PlaceMarker(_dragStart);
            return;
        }

        _isDrawing = true;
        Mouse.Capture(_overlay);
        var brush = new SolidColorBrush(CurrentColor);

        switch (CurrentTool)
        {
            case ToolMode.Arrow:
                // The arrow starts with zero length at the click point and is rebuilt on every
                // move.
                _liveElement = ShapeFactory.CreateArrow(_dragStart, _dragStart, brush, StrokeThickness);
                break;
            case ToolMode.Rectangle:
                _liveElement = new System.Windows.Shapes.Rectangle
                {
                    Stroke = brush,
                    StrokeThickness = StrokeThickness,
                    Fill = FillEnabled ? new SolidColorBrush(Color.FromArgb(70, CurrentColor.R, CurrentColor.G, CurrentColor.B)) : Brushes.Transparent,
                };
                break;
            case ToolMode.Ellipse:
                _liveElement = new System.Windows.Shapes.Ellipse
                {
                    Stroke = brush,
                    StrokeThickness = StrokeThickness,
                    Fill = FillEnabled ? new SolidColorBrush(Color.FromArgb(70, CurrentColor.R, CurrentColor.G, CurrentColor.B)) : Brushes.Transparent,
                };
                break;
            // Only a dashed placeholder box is drawn here; the real pixelation is made on
            // mouse-up.
            case ToolMode.Pixelate:
                _liveElement = new System.Windows.Shapes.Rectangle
                {
                    Stroke = brush,
                    StrokeThickness = 1.5,
                    StrokeDashArray = new DoubleCollection { 3, 2 },
                    Fill = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                };
                break;
            case ToolMode.Freehand:
            case ToolMode.Highlighter:
                // The highlighter uses four times the stroke width but at least 14, at 40%
                // opacity: StrokeThickness 4 gives 16, and 2 gives 14.
                _livePolyline = new Polyline
                {
                    Stroke = brush,
                    StrokeThickness = CurrentTool == ToolMode.Highlighter ? Math.Max(StrokeThickness * 4, 14) : StrokeThickness,
                    StrokeLineJoin = PenLineJoin.Round,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    Opacity = CurrentTool == ToolMode.Highlighter ? 0.4 : 1,
                };
                _livePolyline.Points.Add(_dragStart);
                _liveElement = _livePolyline;
                break;
        }
        // Boxes start at zero size on the click point, so a click without a drag is caught by the
        // dot filter in OnMouseUp instead of leaving NaN sizes.
        if (CurrentTool is ToolMode.Rectangle or ToolMode.Ellipse or ToolMode.Pixelate)
            UpdateRectLike((Shape)_liveElement!, _dragStart, _dragStart);

        // Positions are kept as left and top Margin offsets throughout; MoveElement and the
        // pixelate conversion read them back.
        if (_liveElement is FrameworkElement fe)
        {
            fe.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            fe.VerticalAlignment = VerticalAlignment.Top;
        }
        if (_liveElement is not null) _overlay.Children.Add(_liveElement);
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        // An element drag takes priority over drawing.
        if (_isDraggingElement && _selectedElement is not null)
        {
            var p = e.GetPosition(_overlay);
            // For example, moving from (10, 10) to (13, 8) shifts the element by (3, -2).
            MoveElement(_selectedElement, p - _lastDragPoint);
            _lastDragPoint = p;
            return;
        }
        if (_isDrawing && _liveElement is not null)
        {
            var p = e.GetPosition(_overlay);
            switch (CurrentTool)
            {
                case ToolMode.Arrow:
                    // The arrow is replaced rather than edited, because CreateArrow takes both end
                    // points. The new object becomes _liveElement.
                    _overlay.Children.Remove(_liveElement);
                    _liveElement = ShapeFactory.CreateArrow(_dragStart, p, new SolidColorBrush(CurrentColor), StrokeThickness);
                    _overlay.Children.Add(_liveElement);
                    break;
                case ToolMode.Rectangle:
                case ToolMode.Ellipse:
                case ToolMode.Pixelate:
                    UpdateRectLike((Shape)_liveElement, _dragStart, p);
                    break;
                case ToolMode.Freehand:
                case ToolMode.Highlighter:
                    // Each move event adds one point, so the density of points follows the event
                    // rate.
                    _livePolyline?.Points.Add(p);
                    break;
            }
        }
    }

    private static void UpdateRectLike(Shape shape, Point a, Point b)
    {
        // Normalises any drag direction: dragging from (50, 80) to (20, 30) gives margin (20, 30)
        // and size 30×50, so width and height are never negative.
        double x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
        double w = Math.Abs(a.X - b.X), h = Math.Abs(a.Y - b.Y);
        shape.Width = w;
        shape.Height = h;
        shape.Margin = new Thickness(x, y, 0, 0);
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        // The end of a drag still raises HistoryChanged, so listeners see the moved state even
        // though the history list itself is unchanged.
        if (_isDraggingElement)
        {
            _isDraggingElement = false;
            Mouse.Capture(null);
            HistoryChanged?.Invoke();
            return;
        }
        if (!_isDrawing) return;
        _isDrawing = false;
        Mouse.Capture(null);
        if (_liveElement is null) return;

        // Winzige Formen (versehentlicher Klick) verwerfen — Linien/Arrows/Freehand
        // behalten wir aus Toleranzgründen auch bei kleiner Box, wenn Punkte gesammelt wurden.
        var isDotlike = _liveElement is FrameworkElement fe && fe.Width < 3 && fe.Height < 3;
        // Only rectangle, ellipse and pixelate boxes under 3×3 DIPs are dropped. They are removed
        // from the overlay and never enter the history.
        if (isDotlike && CurrentTool != ToolMode.Freehand && CurrentTool != ToolMode.Highlighter && CurrentTool != ToolMode.Arrow)
        {
            _overlay.Children.Remove(_liveElement);
            _liveElement = null;
            return;
        }

        if (CurrentTool == ToolMode.Pixelate && _liveElement is FrameworkElement pix)
        {
            _overlay.Children.Remove(_liveElement);
            // Converts the DIP box to a pixel rectangle by truncation, with width and height at
            // least 1. Margin (100, 50) and size 40×20 at scale 1.5 give (150, 75, 60, 30).
            var imageRegion = new System.Windows.Int32Rect(
                (int)(pix.Margin.Left * _dpiScale),
                (int)(pix.Margin.Top * _dpiScale),
                (int)Math.Max(1, pix.Width * _dpiScale),
                (int)Math.Max(1, pix.Height * _dpiScale));
            // The placeholder is replaced by an image built from the base bitmap.
            AddPixelatedElement(imageRegion, pix.Margin.Left, pix.Margin.Top, pix.Width, pix.Height);
            _liveElement = null;
            return;
        }

        CommitElement(_liveElement);
        _liveElement = null;
        _livePolyline = null;
    }

    private void AddPixelatedElement(System.Windows.Int32Rect imageRegion, double dipLeft, double dipTop, double dipWidth, double dipHeight)
    {
        // The crop comes from the original capture, not from the overlay, so earlier annotations
        // do not show inside it.
        var pixelated = PixelateService.CreatePixelatedCrop(_baseBitmap, imageRegion, 12);
        var img = new Image
        {
            Source = pixelated,
            Width = dipWidth,
            Height = dipHeight,
            Margin = new Thickness(dipLeft, dipTop, 0, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Tag = "pixelate",
        };
        // Nearest-neighbour scaling keeps the blocks hard-edged when the crop is shown at its DIP
        // size. The "pixelate" tag is what IsPixelation checks for.
        RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.NearestNeighbor);
        CommitElement(img);
    }

    #endregion

    #region Text & Marker

    private void StartTextInput(Point at)
    {
        // The font size follows the stroke width: 4 gives 24, while 2 gives max(14, 12) = 14.
        var tb = new TextBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Foreground = new SolidColorBrush(CurrentColor),
            FontSize = Math.Max(14, StrokeThickness * 6),
            FontFamily = new FontFamily("Segoe UI"),
            FontWeight = FontWeights.SemiBold,
            MinWidth = 40,
            AcceptsReturn = true,
            Margin = new Thickness(at.X, at.Y, 0, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            CaretBrush = new SolidColorBrush(CurrentColor),
        };
        // Losing focus commits the text, so typed text is kept when focus moves elsewhere.
        tb.LostKeyboardFocus += (_, _) => FinishActiveTextBox(commit: true);
        _overlay.Children.Add(tb);
        _activeTextBox = tb;
        tb.Focus();
    }

    private void FinishActiveTextBox(bool commit)
    {
        if (_activeTextBox is null) return;
        var tb = _activeTextBox;
        // The field is cleared before removal so that a nested call, such as LostKeyboardFocus
        // firing as the box leaves the tree, returns at once instead of committing twice.
        _activeTextBox = null;
        _overlay.Children.Remove(tb);

        // Empty or whitespace-only text is dropped. Otherwise a TextBlock with the same look
        // replaces the editor, and only that TextBlock enters the history.
        if (commit && !string.IsNullOrWhiteSpace(tb.Text))
        {
            var text = new TextBlock
            {
                Text = tb.Text,
                Foreground = tb.Foreground,
                FontSize = tb.FontSize,
                FontFamily = tb.FontFamily,
                FontWeight = tb.FontWeight,
                Margin = tb.Margin,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            CommitElement(text);
        }
    }

    private void PlaceMarker(Point at)
    {
        // The number is the count of markers in the history plus one, so the third marker placed
        // gets 3.
        int number = _elements.Count(e => e is FrameworkElement f && f.Tag as string == "marker") + 1;
        var marker = ShapeFactory.CreateMarker(number, new SolidColorBrush(CurrentColor));
        // The top-left corner is placed 14 DIPs left of and above the click.
        marker.Margin = new Thickness(at.X - 14, at.Y - 14, 0, 0);
        marker.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        marker.VerticalAlignment = VerticalAlignment.Top;
        marker.Tag = "marker";
        CommitElement(marker);
        RenumberMarkers();
    }

    private void RenumberMarkers()
    {
        // Numbers follow the history order, so after marker 2 is undone or deleted the remaining
        // markers 1 and 3 become 1 and 2. Every marker counts toward n, but only Grid markers that
        // contain a TextBlock get new text.
        int n = 1;
        foreach (var e in _elements)
        {
            if (e is FrameworkElement f && f.Tag as string == "marker" && e is Grid grid)
            {
                var tb = grid.Children.OfType<TextBlock>().FirstOrDefault();
                if (tb is not null) tb.Text = n.ToString();
                n++;
            }
        }
    }

    #endregion

    #region Verlauf

    private void CommitElement(UIElement element)
    {
        // Live shapes are already in the overlay, while text and pixelation images are not. The
        // check avoids adding an element a second time, which WPF rejects for an element that
        // already has a parent.
        if (!_overlay.Children.Contains(element)) _overlay.Children.Add(element);
        _elements.Add(element);
        // A new commit clears the redo stack, so Redo never re-adds an element after the history
        // has branched.
        _redoStack.Clear();
        HistoryChanged?.Invoke();
    }

    public bool CanUndo => _elements.Count > 0;
    public bool CanRedo => _redoStack.Count > 0;

    public void Undo()
    {
        if (_elements.Count == 0) return;
        // Undo always removes the most recent element, whatever is selected.
        var item = _elements[^1];
        _elements.RemoveAt(_elements.Count - 1);
        _overlay.Children.Remove(item);
        // The selection is cleared if its element is removed, so the selection never refers to an
        // element that is off the canvas.
        if (ReferenceEquals(item, _selectedElement)) SelectElement(null);
        _redoStack.Push(item);
        RenumberMarkers();
        HistoryChanged?.Invoke();
    }

    public void Redo()
    {
        if (_redoStack.Count == 0) return;
        var item = _redoStack.Pop();
        // Redo re-appends the element to the end of both the overlay and the history. The element
        // may have come from Undo or from DeleteSelected.
        _overlay.Children.Add(item);
        _elements.Add(item);
        RenumberMarkers();
        HistoryChanged?.Invoke();
    }

    #endregion

    #region Select / Move

    private void OnDeleteRequested(object sender, MouseButtonEventArgs e)
    {
        // Right-click deletes only in select mode with a selection; Handled stops the event from
        // routing further.
        if (CurrentTool == ToolMode.Select && _selectedElement is not null)
        {
            DeleteSelected();
            e.Handled = true;
        }
    }

    /// <summary>Geht vom Quell-DependencyObject (evtl. innerer TextBlock usw.)
    /// den Visual-Baum hoch, bis ein von uns erzeugtes Overlay-Element gefunden wird.</summary>
    private UIElement? FindTrackedElement(DependencyObject? source)
    {
        // The walk stops at the overlay, so nothing outside the canvas is returned. Live elements
        // and the text box are not in _elements, so they yield null.
        while (source is not null && !ReferenceEquals(source, _overlay))
        {
            if (source is UIElement ue && _elements.Contains(ue)) return ue;
            source = VisualTreeHelper.GetParent(source);
        }
        return null;
    }

    private static bool IsPixelation(UIElement element) =>
        element is FrameworkElement fe && fe.Tag as string == "pixelate";

    /// <summary>Verschiebt ein Element rein in DIP-Koordinaten. Jeder Elementtyp braucht seine
    /// eigene Mechanik: Pfeile ihre Geometrie, Linienzüge ihre Punkte, alles andere die Margin.</summary>
    private static void MoveElement(UIElement element, Vector delta)
    {
        if (delta.X == 0 && delta.Y == 0) return;
        switch (element)
        {
            // Arrows carry their end points in Tag. Both points are shifted and the geometry is
            // rebuilt with the same stroke thickness.
            case System.Windows.Shapes.Path path when path.Tag is ShapeFactory.ArrowGeometryTag tag:
                tag.Start += delta;
                tag.End += delta;
                path.Data = ShapeFactory.BuildArrowGeometry(tag.Start, tag.End, path.StrokeThickness);
                break;
            case Polyline line:
                // A shifted copy replaces the whole point list in one assignment.
                var moved = new System.Windows.Media.PointCollection(line.Points.Count);
                foreach (var p in line.Points) moved.Add(p + delta);
                line.Points = moved;
                break;
            case FrameworkElement fe:
                // Right and bottom margins are reset to 0, which matches how every element is
                // placed.
                fe.Margin = new Thickness(fe.Margin.Left + delta.X, fe.Margin.Top + delta.Y, 0, 0);
                break;
        }
    }

    private void SelectElement(UIElement? element)
    {
        // Only one element glows at a time.
        if (_selectedElement is not null) _selectedElement.Effect = null;
        _selectedElement = element;
        if (_selectedElement is not null) _selectedElement.Effect = SelectionGlow;
    }

    public bool HasSelection => _selectedElement is not null;

    public bool DeleteSelected()
    {
        if (_selectedElement is null) return false;
        var item = _selectedElement;
        // Unlike Undo, this removes an element from any position in the history. The element is
        // pushed onto the redo stack, so the next Redo brings it back at the end of the history.
        // The method returns false when nothing is selected.
        _selectedElement = null;
        _elements.Remove(item);
        _overlay.Children.Remove(item);
        _redoStack.Push(item);
        RenumberMarkers();
        HistoryChanged?.Invoke();
        return true;
    }

    #endregion

    #region Externe Pixelzonen (von OCR-Secrets)

    /// <summary>
    /// Schaltet eine Region im aktuell sichtbaren Bild per Pixelation unkenntlich
    /// (DIP-genauer Overlay, im Export zusammengerendert wie jede andere Annotation).
    /// </summary>
    public void AddExternalPixelation(System.Windows.Int32Rect imageRegion)
    {
        // This is the reverse of the pixel conversion: (150, 75, 60, 30) at scale 1.5 gives a DIP
        // box at (100, 50) of 40×20. The pixel region itself is passed on unchanged for the crop.
        double dipLeft = imageRegion.X / _dpiScale;
        double dipTop = imageRegion.Y / _dpiScale;
        double dipWidth = imageRegion.Width / _dpiScale;
        double dipHeight = imageRegion.Height / _dpiScale;
        AddPixelatedElement(imageRegion, dipLeft, dipTop, dipWidth, dipHeight);
    }

    #endregion

    /// <summary>
    /// These read the layout size, which is 0 until the canvas has been laid out.
    /// </summary>
    public double ImageDipWidth => _overlay.ActualWidth;
    public double ImageDipHeight => _overlay.ActualHeight;
}
