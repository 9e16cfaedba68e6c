/*
 * Shows a borderless, topmost snippet picker near the cursor and reports the chosen text through
 * SnippetChosen. Rows are built from the snippet list grouped by category. Typing in the search
 * box filters the list and rebuilds every row, which resets the highlight to the first row.
 * Window-level key handling moves a highlight index over _visibleRows, and mouse hover sets the
 * same index. Enter or a click passes the row's insert text to Choose, which raises the event and
 * closes. Losing focus also closes the window, with _closing preventing a second Close during
 * shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Schnapp.Interop;
using Schnapp.Services;

namespace Schnapp.Views
{
    /// <summary>
    /// Quick glassmorphism picker for snippets.
    /// Browse/search snippets with arrow keys and Enter, or click one. Snippets with
    /// fields offer the whole group as well as each non-empty field on its own.
    /// </summary>
    internal sealed class SnippetPaletteWindow : Window
    {
        private readonly TextBox _search;
        private readonly StackPanel _list;
        /// <summary>
        /// Unfiltered list from the caller; every filter pass starts again from it.
        /// </summary>
        private readonly List<Snippet> _all;
        /// <summary>
        /// Selectable rows in display order, each with the text it inserts. Category headers and
        /// the empty-list message are not in it, so indexes here count rows only.
        /// </summary>
        private readonly List<(Border Row, string Text)> _visibleRows = new();
        /// <summary>
        /// -1 means no row is highlighted, e.g. when nothing matches.
        /// </summary>
        private int _highlightIndex = -1;
        /// <summary>
        /// WPF raises Deactivated while the window closes, and Close() may not be called then.
        /// </summary>
        private bool _closing;

        /// <summary>
        /// Raised with the insert text of the chosen row just before the window closes; the window
        /// itself inserts nothing.
        /// </summary>
        public event Action<string>? SnippetChosen;

        public SnippetPaletteWindow(List<Snippet> snippets, System.Drawing.Point cursorPhysical, MonitorInfo monitor)
        {
            _all = snippets;

            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            Topmost = true;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Height follows the content (the list scroller caps at 340) while width is fixed, so
            // the real size is only known after layout.
            SizeToContent = SizeToContent.Height;
            Width = 360;

            var outer = new Border
            {
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(14),
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 1),
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop(Color.FromArgb(0xEE, 0x2C, 0x20, 0x28), 0.0),
                        new GradientStop(Color.FromArgb(0xEE, 0x1C, 0x1F, 0x29), 0.5),
                        new GradientStop(Color.FromArgb(0xEE, 0x18, 0x28, 0x2B), 1.0)
                    }
                },
                BorderBrush = new LinearGradientBrush(
                    Color.FromArgb(0x6E, 0xFF, 0x84, 0x52),
                    Color.FromArgb(0x6E, 0x3F, 0xD1, 0xC9),
                    20),
                BorderThickness = new Thickness(1.4),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 28,
                    ShadowDepth = 6,
                    Opacity = 0.4
                }
            };

            var stack = new StackPanel();

            _search = new TextBox
            {
                Background = new SolidColorBrush(Color.FromArgb(90, 0, 0, 0)),
                Foreground = Brushes.White,
                CaretBrush = Brushes.White,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(10, 8, 10, 8),
                FontSize = 14,
                FontFamily = new FontFamily("Segoe UI")
            };
            var searchBox = new Border
            {
                CornerRadius = new CornerRadius(9),
                Child = _search,
                ClipToBounds = true
            };
            stack.Children.Add(searchBox);

            var hints = new TextBlock
            {
                Text = "↑↓ auswählen · Enter einfügen · Esc schließen",
                Foreground = new SolidColorBrush(Color.FromArgb(160, 255, 255, 255)),
                FontSize = 10.5,
                Margin = new Thickness(2, 5, 0, 6)
            };
            stack.Children.Add(hints);

            _list = new StackPanel();
            var scroller = new ScrollViewer
            {
                MaxHeight = 340,
                Content = _list,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            stack.Children.Add(scroller);

            outer.Child = stack;
            Content = outer;

            // Rows exist before the handlers below are attached, so the initial build does not go
            // through Filter.
            BuildRows(_all);

            _search.TextChanged += (_, _) => Filter();
            // PreviewKeyDown on the window runs before the search TextBox sees the key, so arrows,
            // Enter and Escape drive the list while other keys still reach the box.
            PreviewKeyDown += OnKeyDown;
            // Closing sets the flag before the Deactivated event raised during shutdown, so that
            // handler skips Close.
            Closing += (_, _) => _closing = true;
            Deactivated += (_, _) => { if (!_closing) Close(); };
            // Positioning waits for Loaded because ActualWidth and ActualHeight are still zero
            // before the first layout pass.
            Loaded += (_, _) =>
            {
                _search.Focus();
                PositionNear(cursorPhysical, monitor);
            };
        }

        /// <summary>
        /// Converts physical pixels to WPF units by dividing by the monitor's DPI scale, with 1.0
        /// used for a non-positive scale, then clamps the window inside the monitor bounds with a
        /// 12-unit gap. Example at scale 1.5 on a monitor 2880 pixels wide at origin (1920 units):
        /// cursor X 2700 gives 1800, and with ActualWidth 360 the Min clamp moves it to 1548.
        /// </summary>
        private void PositionNear(System.Drawing.Point cursorPhysical, MonitorInfo monitor)
        {
            double dpi = monitor.DpiScale > 0 ? monitor.DpiScale : 1.0;
            double workLeft = monitor.Bounds.Left / dpi;
            double workTop = monitor.Bounds.Top / dpi;
            double workRight = monitor.Bounds.Right / dpi;
            double workBottom = monitor.Bounds.Bottom / dpi;

            double left = cursorPhysical.X / dpi;
            double top = cursorPhysical.Y / dpi;

            left = Math.Min(left, workRight - ActualWidth - 12);
            top = Math.Min(top, workBottom - ActualHeight - 12);
            // The lower bounds are applied last, so when the window is larger than the monitor the
            // top-left gap wins over the bottom-right one.
            left = Math.Max(left, workLeft + 12);
            top = Math.Max(top, workTop + 12);

            Left = left;
            Top = top;
        }

        /// <summary>
        /// Shared by all rows; only the highlighted row gets the tinted brush.
        /// </summary>
        private static readonly Brush RowIdleBrush = Brushes.Transparent;
        private static readonly Brush RowHighlightBrush = new SolidColorBrush(Color.FromArgb(0x3C, 0xFF, 0x84, 0x52));

        /// <summary>
        /// Clears and rebuilds the whole list, headers included, from the given snippets. GroupBy
        /// places each category once, at the position of its first snippet, with all of that
        /// category's snippets gathered under it.
        /// </summary>
        private void BuildRows(IEnumerable<Snippet> snippets)
        {
            _list.Children.Clear();
            _visibleRows.Clear();
            _highlightIndex = -1;

            foreach (var group in snippets.GroupBy(s => s.Category))
            {
                _list.Children.Add(new TextBlock
                {
                    Text = group.Key.ToUpperInvariant(),
                    Foreground = new SolidColorBrush(Color.FromArgb(170, 255, 132, 82)),
                    FontSize = 10.5,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(6, 10, 0, 4)
                });

                foreach (var s in group)
                {
                    // A snippet with fields gives one emphasized row inserting CombinedFieldText,
                    // then an indented row for each field with a non-blank value that inserts that
                    // value alone. Other snippets give one row inserting Content.
                    if (s.HasFields)
                    {
                        AddRow(s.Name, "gesamte Gruppe einfügen", s.CombinedFieldText, indent: 0, emphasize: true);

                        foreach (var f in s.Fields)
                        {
                            if (string.IsNullOrWhiteSpace(f.Value))
                            {
                                continue;
                            }
                            AddRow(f.Label, f.Value, f.Value, indent: 16, emphasize: false);
                        }
                    }
                    else
                    {
                        AddRow(s.Name, s.Content, s.Content, indent: 0, emphasize: true);
                    }
                }
            }

            // With no rows a hint is shown and the highlight stays -1, so Enter does nothing;
            // otherwise the first row is pre-selected.
            if (_visibleRows.Count == 0)
            {
                _list.Children.Add(new TextBlock
                {
                    Text = "Keine Bausteine gefunden. Über das Tray-Menü „Textbausteine verwalten” anlegen.",
                    Foreground = new SolidColorBrush(Color.FromArgb(170, 255, 255, 255)),
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(6, 10, 0, 0)
                });
            }
            else
            {
                SetHighlight(0);
            }
        }

        /// <summary>
        /// Runs on every text change. A trimmed, case-insensitive substring match on name,
        /// category, content or any field label or value keeps the whole snippet, so all its
        /// non-blank fields reappear even if only one matched. An empty query shows everything.
        /// </summary>
        private void Filter()
        {
            string query = _search.Text.Trim();
            IEnumerable<Snippet> filtered = string.IsNullOrEmpty(query)
                ? _all
                : _all.Where(s =>
                    s.Name.Contains(query, StringComparison.OrdinalIgnoreCase)
                    || s.Category.Contains(query, StringComparison.OrdinalIgnoreCase)
                    || s.Content.Contains(query, StringComparison.OrdinalIgnoreCase)
                    || s.Fields.Any(f => f.Label.Contains(query, StringComparison.OrdinalIgnoreCase)
                                         || f.Value.Contains(query, StringComparison.OrdinalIgnoreCase)));
            BuildRows(filtered);
        }

        /// <summary>
        /// Appends one selectable row and registers it in _visibleRows; emphasize sets the title
        /// size and weight, and indent sets the left margin.
        /// </summary>
        private void AddRow(string title, string subtitle, string insertText, double indent, bool emphasize)
        {
            var titleBlock = new TextBlock
            {
                Text = title,
                Foreground = Brushes.White,
                FontSize = emphasize ? 13.5 : 12.5,
                FontWeight = emphasize ? FontWeights.SemiBold : FontWeights.Normal
            };

            // The subtitle is flattened to one line and cut to 54 characters plus an ellipsis,
            // e.g. a 60-character text shows its first 54; the inserted text keeps its full form.
            string subtitleText = subtitle.Replace("\r", " ").Replace("\n", " ").Trim();
            if (subtitleText.Length > 54)
            {
                subtitleText = subtitleText[..54] + "…";
            }

            var subtitleBlock = new TextBlock
            {
                Text = subtitleText,
                Foreground = new SolidColorBrush(Color.FromArgb(170, 255, 255, 255)),
                FontSize = 11,
                Margin = new Thickness(0, 2, 0, 0)
            };

            var rowStack = new StackPanel();
            rowStack.Children.Add(titleBlock);
            rowStack.Children.Add(subtitleBlock);

            var row = new Border
            {
                Background = RowIdleBrush,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(indent, 0, 0, 0),
                Child = rowStack,
                Cursor = Cursors.Hand
            };
            row.MouseLeftButtonUp += (_, _) => Choose(insertText);
            _list.Children.Add(row);

            // The index is taken before adding, so it equals this row's position; the hover
            // handler keeps this value instead of reading the list later.
            int capturedIndex = _visibleRows.Count;
            _visibleRows.Add((row, insertText));
            row.MouseEnter += (_, _) => SetHighlight(capturedIndex);
        }

        /// <summary>
        /// Restores the old row, then tints the new one; an out-of-range index, -1 included, just
        /// clears the highlight.
        /// </summary>
        private void SetHighlight(int index)
        {
            if (_highlightIndex >= 0 && _highlightIndex < _visibleRows.Count)
            {
                _visibleRows[_highlightIndex].Row.Background = RowIdleBrush;
            }

            _highlightIndex = index;

            if (_highlightIndex >= 0 && _highlightIndex < _visibleRows.Count)
            {
                _visibleRows[_highlightIndex].Row.Background = RowHighlightBrush;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    Close();
                    e.Handled = true;
                    break;
                case Key.Down:
                    // Moves stop at the ends instead of wrapping; from -1, both Down and Up land
                    // on row 0.
                    if (_visibleRows.Count > 0) SetHighlight(Math.Min(_highlightIndex + 1, _visibleRows.Count - 1));
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (_visibleRows.Count > 0) SetHighlight(Math.Max(_highlightIndex - 1, 0));
                    e.Handled = true;
                    break;
                // Enter is swallowed even with no highlighted row, so it never reaches the search
                // box.
                case Key.Enter:
                    if (_highlightIndex >= 0 && _highlightIndex < _visibleRows.Count)
                    {
                        Choose(_visibleRows[_highlightIndex].Text);
                    }
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Listeners run before Close, so they get the text while the window still exists.
        /// </summary>
        private void Choose(string text)
        {
            SnippetChosen?.Invoke(text);
            Close();
        }
    }
}
