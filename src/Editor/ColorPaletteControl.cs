/*
 * A horizontal colour picker made of eight preset swatches, a panel of recently used colours and a
 * gradient button that opens the Windows Forms colour dialog. Clicking a swatch or confirming the
 * dialog raises ColorSelected with that colour and moves it to the front of the recent list. The
 * recent list holds at most five colours, and its swatches are rebuilt on every change. At most
 * one swatch has a white outline marking the current choice, and a colour taken from the dialog
 * leaves no swatch outlined.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Schnapp.Editor;

/// <summary>
/// Kompakte Farbauswahl: 8 Presets + bis zu 5 zuletzt verwendete + Farbpicker.
/// </summary>
internal sealed class ColorPaletteControl : StackPanel
{
    private static readonly Color[] Presets =
    [
        Color.FromRgb(0xE8, 0x5A, 0x2A), // ember
        Color.FromRgb(0x0F, 0x8C, 0x86), // teal
        Color.FromRgb(0xE0, 0x3B, 0x3B), // blut
        Color.FromRgb(0xF2, 0xB6, 0x05), // sonne
        Color.FromRgb(0x2E, 0x7D, 0xE1), // signal
        Color.FromRgb(0x2F, 0xA8, 0x4A), // mint
        Colors.White,
        Color.FromRgb(0x1B, 0x1E, 0x27), // tinte
    ];

    /// <summary>
    /// Most recent first, with no duplicates and at most five entries.
    /// </summary>
    private readonly LinkedList<Color> _recent = new();
    private readonly StackPanel _recentPanel;
    /// <summary>
    /// The one swatch outlined in white; it is null after a custom colour is chosen.
    /// </summary>
    private Border? _selectedSwatch;

    public event Action<Color>? ColorSelected;

    public ColorPaletteControl()
    {
        Orientation = Orientation.Horizontal;
        VerticalAlignment = VerticalAlignment.Center;

        foreach (var c in Presets)
        {
            Children.Add(CreateSwatch(c));
        }

        // The recent panel sits between the presets and the picker button.
        _recentPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10, 0, 0, 0) };
        Children.Add(_recentPanel);

        // Farbpicker-Button (gradient)
        var pickerButton = new Border
        {
            Width = 22, Height = 22, CornerRadius = new CornerRadius(11),
            Margin = new Thickness(6, 0, 0, 0),
            Background = new LinearGradientBrush(
                Color.FromRgb(0xE8, 0x5A, 0x2A), Color.FromRgb(0x2E, 0x7D, 0xE1), 45),
            BorderBrush = Brushes.White, BorderThickness = new Thickness(1.5),
            Cursor = Cursors.Hand,
            ToolTip = "Eigene Farbe wählen",
        };
        pickerButton.MouseLeftButtonDown += (_, _) => PickCustomColor();
        Children.Add(pickerButton);
    }

    private Border CreateSwatch(Color color, bool isRecent = false)
    {
        var swatch = new Border
        {
            Width = 20, Height = 20, CornerRadius = new CornerRadius(10),
            Background = new SolidColorBrush(color),
            Margin = new Thickness(isRecent ? 4 : 3, 0, 0, 0),
            BorderThickness = new Thickness(1.5),
            BorderBrush = Brushes.Transparent,
            Cursor = Cursors.Hand,
        };
        // Each handler captures its own colour and swatch, so no lookup is needed on click.
        swatch.MouseLeftButtonDown += (_, _) => Select(color, swatch);
        return swatch;
    }

    private void Select(Color color, Border swatch)
    {
        // The previous outline is cleared first. ColorSelected fires before the recent list is
        // updated.
        if (_selectedSwatch is not null) _selectedSwatch.BorderBrush = Brushes.Transparent;
        swatch.BorderBrush = Brushes.White;
        _selectedSwatch = swatch;
        ColorSelected?.Invoke(color);
        PushRecent(color);
    }

    private void PickCustomColor()
    {
        // The using statement disposes the dialog; FullOpen shows the custom colour section
        // straight away.
        using var dialog = new System.Windows.Forms.ColorDialog { FullOpen = true };
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // The dialog's alpha is not carried over, so the resulting colour is always opaque.
            var color = Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B);
            // A custom colour has no swatch of its own, so no swatch stays outlined.
            if (_selectedSwatch is not null) _selectedSwatch.BorderBrush = Brushes.Transparent;
            _selectedSwatch = null;
            ColorSelected?.Invoke(color);
            PushRecent(color);
        }
    }

    private void PushRecent(Color color)
    {
        // A colour that is already listed moves to the front.
        _recent.Remove(color);
        // Remove takes out the one earlier copy, if there is one, so the colour is never listed
        // twice.
        _recent.AddFirst(color);
        while (_recent.Count > 5) _recent.RemoveLast();

        // The panel is rebuilt from the list each time, so the swatches always match _recent and
        // its order; a selected recent swatch is outlined again at its new place in front.
        bool recentSelected = _selectedSwatch?.Parent == _recentPanel;
        // A click on a preset leaves its outline untouched, because the preset is not a child of
        // _recentPanel.
        _recentPanel.Children.Clear();
        foreach (var c in _recent)
        {
            _recentPanel.Children.Add(CreateSwatch(c, isRecent: true));
        }
        if (recentSelected)
        {
            // The selected recent colour has just been pushed to the front, so index 0 holds its
            // new swatch.
            _selectedSwatch = (Border)_recentPanel.Children[0];
            _selectedSwatch.BorderBrush = Brushes.White;
        }
    }

    private void OnPickerButtonClick(object sender, MouseButtonEventArgs e) => PickCustomColor();
}
