/*
 * Builds a horizontal editor toolbar entirely in code and turns clicks into events. It keeps only
 * selection state: the current tool, the lit buttons and the fill flag. The constructor adds every
 * control to one StackPanel in display order, and the bar starts hidden. Tools are reached through
 * a round hub button that toggles a popup ring. Choosing a ring item goes through SelectTool,
 * which relights the buttons, updates both hub icons and raises ToolSelected. Color, thickness,
 * fill and the action buttons only raise their events, while dragging the bare bar or the handle
 * moves the host window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Schnapp.Editor;

internal sealed partial class ToolbarControl : Border
{
    // Restliches UI gedimmt, AKTIVES Werkzeug bekommt die Marken-Akzentfarbe.
    private static readonly Brush IconIdle = new SolidColorBrush(Color.FromRgb(0xC7, 0xCB, 0xD6));
    /// <summary>
    /// IconActive is also the ring brush of the chosen color swatch and the fill label color while
    /// fill is on.
    /// </summary>
    private static readonly Brush IconActive = Brushes.White;
    /// <summary>
    /// AccentBrush colors the lit tool's icon and both hub icons; AccentTealBrush only colors
    /// action icons added with accent: true, which here is Save alone.
    /// </summary>
    private static readonly Brush AccentBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0x84, 0x52));
    private static readonly Brush AccentTealBrush = new SolidColorBrush(Color.FromRgb(0x3F, 0xD1, 0xC9));

    private readonly StackPanel _root;
    /// <summary>
    /// Keyed by the mode from RingTools; Ellipse never gets an entry, which is why SelectTool and
    /// RefreshHubIcon map it to Rectangle.
    /// </summary>
    private readonly Dictionary<ToolMode, Border> _toolButtons = new();
    /// <summary>
    /// Null until the first SelectTool call, so at start no ring item is lit even though
    /// CurrentTool is Arrow.
    /// </summary>
    private Border? _activeToolButton;
    private readonly Border _fillToggle;
    private Border? _activeSwatch;
    /// <summary>
    /// Starts false and is only flipped by ToggleFill.
    /// </summary>
    private bool _fillOn;

    // Jedes Werkzeug nur EINMAL – Rechteck und Ellipse sind ein wechselndes Werkzeug.
    private static readonly (ToolMode Mode, Func<Brush, Canvas> Icon, string Tooltip)[] RingTools =
    {
        (ToolMode.Arrow, Icons.Arrow, "Pfeil"),
        (ToolMode.Rectangle, Icons.Shapes, "Rechteck / Ellipse (erneut klicken zum Wechseln)"),
        (ToolMode.Freehand, Icons.Freehand, "Freihand-Stift"),
        (ToolMode.Text, Icons.TextTool, "Text"),
        (ToolMode.Highlighter, Icons.Highlighter, "Textmarker"),
        (ToolMode.Pixelate, Icons.Pixelate, "Verpixeln"),
        (ToolMode.Marker, Icons.Marker, "Nummerierter Marker"),
        (ToolMode.Select, Icons.Select, "Element auswählen und löschen (Entf oder Rechtsklick)")
    };
    /// <summary>
    /// _hubButton is the bar's entry to the ring, _ringPopup the ring itself and _popupHub the
    /// close button in its centre; AddRadialToolPicker sets all three during construction.
    /// </summary>
    private Border? _hubButton;
    private Popup? _ringPopup;
    private Border? _popupHub;
    /// <summary>
    /// With eight tools the items sit 45 degrees apart; RingRadius plus half an item is 88, which
    /// stays inside the 100 half-width of the canvas and leaves 12 px at each edge.
    /// </summary>
    private const double RingItemSize = 40, RingRadius = 68, RingCanvasSize = 200;

    /// <summary>
    /// The order of the Add calls below is the left-to-right order on the bar, so moving a call
    /// moves its control.
    /// </summary>
    public ToolbarControl()
    {
        // Global UI-Schrift (Segoe UI Variable • Inter-Fallback).
        TextElement.SetFontFamily(this, new FontFamily("Segoe UI Variable,Segoe UI,Inter,Arial"));
        _root = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        Child = _root;
        // Hidden, unlike Collapsed, keeps the bar's layout size; nothing in this class makes it
        // visible.
        Visibility = Visibility.Hidden;
        // This handler only starts a drag for clicks on the bar's own background; see OnMouseDown.
        MouseLeftButtonDown += OnMouseDown;

        AddDragHandle();
        AddRadialToolPicker();
        AddSeparator();
        AddThicknessPicker();
        AddSeparator();
        // No swatch is ringed at start and ColorChanged is not raised, so none of these colors is
        // reported until one is clicked.
        AddColorSwatch(Color.FromRgb(225, 29, 36));   // Schnapp Red
        AddColorSwatch(Color.FromRgb(255, 132, 82)); // Schnapp Orange
        AddColorSwatch(Color.FromRgb(245, 178, 76)); // Schnapp Amber
        AddColorSwatch(Color.FromRgb(63, 209, 201));  // Schnapp Teal
        AddColorSwatch(Color.FromRgb(245, 248, 245)); // near-White
        // _fillToggle is assigned only after AddActionToggle returns, but ToggleFill runs on a
        // later click, so UpdateFillToggleVisual always finds it set.
        _fillToggle = AddActionToggle(() => ToggleFill(), "Form ausfüllen (solid) an/aus");
        AddSeparator();
        AddAction(Icons.Undo, "Rückgängig (Strg+Z)", () => UndoRequested?.Invoke());
        AddAction(Icons.Redo, "Wiederholen (Strg+Y)", () => RedoRequested?.Invoke());
        AddAction(Icons.TextCopy, "Erkenne Text im Bild (OCR) & kopiere ihn", () => OcrCopyRequested?.Invoke());
        AddAction(Icons.Redaction, "Sensible Bereiche erkennen & schwärzen (Smart-Unredactable)", () => SmartRedactionRequested?.Invoke());
        AddSeparator();
        AddAction(Icons.Frame, "Rand hinzufügen (Zum Hervorheben)", () => FrameRequested?.Invoke());
        AddAction(Icons.Pin, "Aufpinnen (schwebend oben im Vordergrund)", () => PinRequested?.Invoke());
        AddSeparator();
        AddAction(Icons.Copy, "In die Zwischenablage kopieren", () => CopyRequested?.Invoke());
        AddAction(Icons.Save, "Speichern", () => SaveRequested?.Invoke(), accent: true);
        AddAction(Icons.Close, "Abbrechen (Esc)", () => CloseRequested?.Invoke(), size: 28);
    }

    public event Action<ToolMode>? ToolSelected;
    public event Action<Color>? ColorChanged;
    public event Action<double>? ThicknessChanged;
    public event Action<bool>? FillToggled;
    public event Action? UndoRequested;
    public event Action? RedoRequested;
    public event Action? CopyRequested;
    public event Action? SaveRequested;
    public event Action? PinRequested;
    public event Action? FrameRequested;
    public event Action? SmartRedactionRequested;
    public event Action? OcrCopyRequested;
    public event Action? CloseRequested;

    /// <summary>
    /// Starts as Arrow without raising ToolSelected; the hub shows the Arrow icon because
    /// RefreshHubIcon runs during construction.
    /// </summary>
    public ToolMode CurrentTool { get; private set; } = ToolMode.Arrow;

    /// <summary>
    /// Sets CurrentTool first and raises ToolSelected last, so handlers read the new value. The
    /// previous button gets the dark ring background and its idle icon back, rebuilt from the
    /// factory in its Tag. The new one gets a translucent orange fill and an accent icon. A mode
    /// with no button, such as None, leaves nothing lit.
    /// </summary>
    private void SelectTool(ToolMode mode, Func<Brush, Canvas>? iconFactory = null)
    {
        CurrentTool = mode;
        // Rechteck/Ellipse teilen sich einen Hub-Slot – aktiv ist immer "Rechteck" im Hub,
        // die Form selbst wechselt man mit erneutem Klick (ShareX-Stil).
        var buttonKey = mode == ToolMode.Ellipse ? ToolMode.Rectangle : mode;
        if (_activeToolButton != null)
        {
            _activeToolButton.Background = new SolidColorBrush(Color.FromRgb(0x1C, 0x1F, 0x29));
            if (_activeToolButton.Tag is Func<Brush, Canvas> oldIcon) _activeToolButton.Child = oldIcon(IconIdle);
        }
        if (_toolButtons.TryGetValue(buttonKey, out var button))
        {
            button.Background = new SolidColorBrush(Color.FromArgb(0x5A, 0xFF, 0x84, 0x52));
            if (button.Tag is Func<Brush, Canvas> icon) button.Child = icon(AccentBrush);
            _activeToolButton = button;
        }
        // Runs for every mode, so the hub face also follows a Rectangle/Ellipse swap.
        RefreshHubIcon();
        ToolSelected?.Invoke(mode);
    }

    /// <summary>
    /// Array.Find returns the default tuple when no entry matches, and its Icon is null. So a mode
    /// outside the ring, such as None, falls back to the Arrow icon, while Ellipse looks up
    /// Rectangle and shows the Shapes icon. It needs _hubButton set, but _popupHub may still be
    /// null.
    /// </summary>
    private void RefreshHubIcon()
    {
        var buttonKey = CurrentTool == ToolMode.Ellipse ? ToolMode.Rectangle : CurrentTool;
        Func<Brush, Canvas> icon = Array.Find(RingTools, t => t.Mode == buttonKey).Icon ?? Icons.Arrow;
        _hubButton!.Child = icon(AccentBrush);
        if (_popupHub != null) _popupHub.Child = icon(AccentBrush);
    }

    private void AddRadialToolPicker()
    {
        // ShareX-Muster, aber stilisiert: Haupt-Button = Werkzeug-Hub; Klick öffnet einen
        // fächerförmigen Ring mit allen Werkzeugen, Klick wählt.
        _hubButton = new Border
        {
            Width = 38,
            Height = 38,
            CornerRadius = new CornerRadius(19),
            Background = new SolidColorBrush(Color.FromArgb(0x3C, 0xFF, 0x84, 0x52)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x96, 0xFF, 0x84, 0x52)),
            BorderThickness = new Thickness(1.5),
            Margin = new Thickness(2, 0, 4, 0),
            ToolTip = "Werkzeug wählen",
            Cursor = Cursors.Hand
        };
        // The hub exists before the ring is built, and the ring creates _popupHub, so both are set
        // when RefreshHubIcon runs below.
        _ringPopup = BuildRingPopup();
        // Centred on the hub, the ring opens around the button; StaysOpen false closes it on a
        // click outside, and AllowsTransparency lets the canvas corners outside the round backdrop
        // show through.
        _ringPopup.PlacementTarget = _hubButton;
        _ringPopup.Placement = PlacementMode.Center;
        _ringPopup.StaysOpen = false;
        _ringPopup.AllowsTransparency = true;
        _hubButton.MouseLeftButtonDown += (_, e) =>
        {
            // Marks the click handled so it does not bubble on to the toolbar's own handler or
            // further parents.
            e.Handled = true;
            _ringPopup.IsOpen = !_ringPopup.IsOpen;
        };
        _root.Children.Add(_hubButton);
        RefreshHubIcon();
    }

    /// <summary>
    /// Lays everything out on a fixed 200×200 canvas: a round backdrop, one item per RingTools
    /// entry, and the close hub added last so it draws on top.
    /// </summary>
    private Popup BuildRingPopup()
    {
        var canvas = new Canvas { Width = RingCanvasSize, Height = RingCanvasSize };
        double center = RingCanvasSize / 2;

        // Zentrale dunkle Plakette hinter dem Ring
        var backdrop = new Ellipse
        {
            Width = RingRadius * 2 + RingItemSize + 8,
            Height = RingRadius * 2 + RingItemSize + 8,
            Fill = new LinearGradientBrush(Color.FromArgb(0xEE, 0x2C, 0x20, 0x28), Color.FromArgb(0xEE, 0x18, 0x28, 0x2B), 45),
            Stroke = new LinearGradientBrush(Color.FromArgb(0x8C, 0xFF, 0x84, 0x52), Color.FromArgb(0x8C, 0x3F, 0xD1, 0xC9), 45),
            StrokeThickness = 1.4,
            Effect = new DropShadowEffect { BlurRadius = 26, ShadowDepth = 4, Opacity = 0.4 }
        };
        // The diameter is 68*2+40+8 = 184, so the backdrop spans 8 to 192 and reaches 4 px past
        // the outermost item edges at 12 and 188.
        Canvas.SetLeft(backdrop, center - (RingRadius * 2 + RingItemSize + 8) / 2);
        Canvas.SetTop(backdrop, center - (RingRadius * 2 + RingItemSize + 8) / 2);
        canvas.Children.Add(backdrop);

        for (int index = 0; index < RingTools.Length; index++)
        {
            var (mode, iconFactory, tooltip) = RingTools[index];
            // Index 0 at -π/2 points straight up, and each next tool sits 2π/8 = 45 degrees
            // further clockwise, since WPF's y axis points down. Traced: index 0 gives left 100-20
            // = 80 and top 100-68-20 = 12; index 2 (angle 0) gives left 148 and top 80.
            double angle = -Math.PI / 2 + index * (2 * Math.PI / RingTools.Length); // oben anfangend
            double left = center + RingRadius * Math.Cos(angle) - RingItemSize / 2;
            double top = center + RingRadius * Math.Sin(angle) - RingItemSize / 2;
            // CreateRingItem also registers the item in _toolButtons.
            Border item = CreateRingItem(mode, iconFactory, tooltip);
            Canvas.SetLeft(item, left);
            Canvas.SetTop(item, top);
            canvas.Children.Add(item);
        }

        // Zentrum: schließt den Ring ohne Auswahl
        _popupHub = new Border
        {
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(22),
            Background = new SolidColorBrush(Color.FromRgb(0x1C, 0x1F, 0x29)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x96, 0xFF, 0x84, 0x52)),
            BorderThickness = new Thickness(1.6),
            Cursor = Cursors.Hand,
            ToolTip = "Schließen"
        };
        // Fires on button-up like the ring items, and closing this way leaves CurrentTool
        // unchanged.
        _popupHub.MouseLeftButtonUp += (_, _) => _ringPopup!.IsOpen = false;
        // Subtracting half of 44 centres the hub on (100, 100).
        Canvas.SetLeft(_popupHub, center - 22);
        Canvas.SetTop(_popupHub, center - 22);
        canvas.Children.Add(_popupHub);

        return new Popup { Child = canvas };
    }

    /// <summary>
    /// Tag keeps the icon factory so SelectTool can redraw the same glyph in the idle or accent
    /// color. The Rectangle item is a two-state switch: while Rectangle is active it picks Ellipse,
    /// while Ellipse is active it picks Rectangle, and from any other tool it picks Rectangle.
    /// Every click then closes the ring.
    /// </summary>
    private Border CreateRingItem(ToolMode mode, Func<Brush, Canvas> iconFactory, string tooltip)
    {
        var b = new Border
        {
            Width = RingItemSize,
            Height = RingItemSize,
            CornerRadius = new CornerRadius(RingItemSize / 2), // Vollkreis
            Background = new SolidColorBrush(Color.FromRgb(0x1C, 0x1F, 0x29)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x5A, 0xFF, 0xFF, 0xFF)),
            BorderThickness = new Thickness(1),
            Child = iconFactory(IconIdle),
            ToolTip = tooltip,
            Cursor = Cursors.Hand,
            Tag = iconFactory
        };
        b.MouseLeftButtonUp += (_, _) =>
        {
            if (mode == ToolMode.Rectangle && CurrentTool == ToolMode.Rectangle)
                SelectTool(ToolMode.Ellipse, Icons.Shapes);
            else if (mode == ToolMode.Rectangle && CurrentTool == ToolMode.Ellipse)
                SelectTool(ToolMode.Rectangle, Icons.Shapes);
            else
                SelectTool(mode);
            _ringPopup!.IsOpen = false;
        };
        // A later entry with the same mode would replace an earlier one; RingTools lists each mode
        // once.
        _toolButtons[mode] = b;
        return b;
    }

    /// <summary>
    /// Unlike AddAction, this shows a small text label instead of an icon and returns the Border so
    /// the caller can restyle it later.
    /// </summary>
    private Border AddActionToggle(Action onClick, string tooltip)
    {
        var border = new Border
        {
            Width = 34,
            Height = 34,
            Background = Brushes.Transparent,
            CornerRadius = new CornerRadius(8),
            Margin = new Thickness(2, 0, 2, 0),
            ToolTip = tooltip,
            Cursor = Cursors.Hand
        };
        border.Child = new TextBlock
        {
            Text = "Füll",
            FontSize = 9, // ShareX-kleiner Text-Toggle statt Eimer-Icon
            Foreground = IconIdle,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Segoe UI")
        };
        border.MouseLeftButtonDown += (_, _) => onClick();
        _root.Children.Add(border);
        return border;
    }

    private void ToggleFill()
    {
        // The event carries the new state, e.g. true after the first click, and is raised before
        // the visual catches up.
        _fillOn = !_fillOn;
        FillToggled?.Invoke(_fillOn);
        UpdateFillToggleVisual();
    }

    /// <summary>
    /// The 2 px border is reserved even while transparent, so ringing a swatch changes only its
    /// brush, not its size. Each closure captures its own swatch and color, while _activeSwatch,
    /// shared by all swatches, keeps at most one ringed.
    /// </summary>
    private void AddColorSwatch(Color color)
    {
        var swatch = new Border
        {
            Width = 18,
            Height = 18,
            CornerRadius = new CornerRadius(9),
            Background = new SolidColorBrush(color),
            BorderBrush = Brushes.Transparent,
            BorderThickness = new Thickness(2),
            Margin = new Thickness(3, 0, 3, 0),
            Cursor = Cursors.Hand
        };
        swatch.MouseLeftButtonDown += (_, _) =>
        {
            if (_activeSwatch != null) _activeSwatch.BorderBrush = Brushes.Transparent;
            swatch.BorderBrush = IconActive;
            _activeSwatch = swatch;
            RaiseColorChanged(color);
        };
        _root.Children.Add(swatch);
    }

    /// <summary>
    /// The only place ColorChanged is raised.
    /// </summary>
    private void RaiseColorChanged(Color color)
    {
        ColorChanged?.Invoke(color);
    }

    private void UpdateFillToggleVisual()
    {
        // Uses the same translucent orange as the hub button's background.
        _fillToggle.Background = _fillOn ? new SolidColorBrush(Color.FromArgb(0x3C, 0xFF, 0x84, 0x52)) : Brushes.Transparent;
        if (_fillToggle.Child is TextBlock text)
            text.Foreground = _fillOn ? IconActive : IconIdle;
    }

    /// <summary>
    /// Each pair is the stroke thickness sent with ThicknessChanged and the dot diameter shown for
    /// it. The local active is captured by all three click handlers, so it acts as the picker's
    /// shared selection.
    /// </summary>
    private void AddThicknessPicker()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var sizes = new[] { (2.0, 6.0), (4.0, 9.0), (8.0, 13.0) };
        Border? active = null;
        foreach (var (thickness, dotSize) in sizes)
        {
            var dot = new Ellipse { Width = dotSize, Height = dotSize, Fill = IconIdle };
            var btn = new Border
            {
                Width = 26,
                Height = 26,
                Background = Brushes.Transparent,
                Child = dot,
                CornerRadius = new CornerRadius(6),
                Cursor = Cursors.Hand
            };
            btn.MouseLeftButtonDown += (_, _) =>
            {
                if (active != null) active.Background = Brushes.Transparent;
                btn.Background = new SolidColorBrush(Color.FromArgb(0x32, 0xFF, 0xFF, 0xFF));
                active = btn;
                ThicknessChanged?.Invoke(thickness);
            };
            // Only lights 4 at start; ThicknessChanged is not raised until a click.
            if (thickness == 4) { active = btn; btn.Background = new SolidColorBrush(Color.FromArgb(0x32, 0xFF, 0xFF, 0xFF)); }
            panel.Children.Add(btn);
        }
        _root.Children.Add(panel);
    }

    /// <summary>
    /// The icon is drawn once, teal when accent is set, and is never relit; the action runs on
    /// mouse down.
    /// </summary>
    private void AddAction(Func<Brush, Canvas> iconFactory, string tooltip, Action onClick, bool accent = false, double size = 34)
    {
        var b = new Border
        {
            Width = size,
            Height = size,
            Background = Brushes.Transparent,
            CornerRadius = new CornerRadius(8),
            Child = iconFactory(accent ? AccentTealBrush : IconIdle),
            Margin = new Thickness(2, 0, 2, 0),
            ToolTip = tooltip,
            Cursor = Cursors.Hand
        };
        b.MouseLeftButtonDown += (_, _) => onClick();
        _root.Children.Add(b);
    }

    private void AddSeparator()
    {
        _root.Children.Add(new Border
        {
            Width = 1,
            Height = 22,
            Background = new SolidColorBrush(Color.FromRgb(0x30, 0x35, 0x49)),
            Margin = new Thickness(6, 0, 6, 0)
        });
    }

    // Dünne Drag-Lasche am Bar-Anfang.
    private void AddDragHandle()
    {
        var handle = new Border
        {
            Width = 22,
            Height = 34,
            Background = Brushes.Transparent,
            Child = Icons.DragHandle(IconIdle),
            Cursor = Cursors.SizeAll,
            ToolTip = "Ziehen, um das Fenster zu verschieben",
            Margin = new Thickness(0, 0, 2, 0)
        };
        // DragMove moves the window that contains the bar; GetWindow returns null when there is
        // none, and then nothing happens.
        handle.MouseLeftButtonDown += (_, _) => Window.GetWindow(this)?.DragMove();
        _root.Children.Add(handle);
    }

    /// <summary>
    /// A click on a child control has that child as OriginalSource, so only bare bar or panel area
    /// starts a drag and the buttons keep their own clicks.
    /// </summary>
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (ReferenceEquals(e.OriginalSource, this) || ReferenceEquals(e.OriginalSource, _root))
            Window.GetWindow(this)?.DragMove();
    }
}
