/*
 * Lets the user edit the two global hotkeys, the save folder and the two auto-copy and auto-save
 * switches, working on private copies until Save writes them back. The constructor loads the
 * settings once, copies the hotkey parts into fields and fills the controls. The key handler
 * captures a new combination into those fields and refreshes both labels. Save copies the fields
 * and control values into the loaded settings object and persists it, while Cancel drops them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Schnapp.Services;
using Forms = System.Windows.Forms;

namespace Schnapp.Views
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Loaded once per window; Save changes and stores this same instance, so settings
        /// properties this window never assigns keep their loaded values.
        /// </summary>
        private readonly AppSettings _settings = SettingsService.Load();
        /// <summary>
        /// Working copies of both hotkeys in stored form: modifiers as a comma-separated list such
        /// as "Control,Shift" and the key name such as "S".
        /// </summary>
        private string _modifiers;
        private string _key;
        private string _snippetModifiers;
        private string _snippetKey;

        public SettingsWindow()
        {
            InitializeComponent();
            _modifiers = _settings.Modifiers;
            _key = _settings.Key;
            _snippetModifiers = _settings.SnippetModifiers;
            _snippetKey = _settings.SnippetKey;
            FolderBox.Text = _settings.SaveFolder;
            AutoCopyCheck.IsChecked = _settings.AutoCopyToClipboard;
            AutoSaveCheck.IsChecked = _settings.AutoSaveToFolder;
            UpdateHotkeyLabels();
        }

        /// <summary>
        /// Turns the stored form into a display label, e.g. "Control,Shift" and "S" give "Strg +
        /// Umschalt + S"; unknown modifier names are shown as written, and an empty modifier list
        /// yields just the key.
        /// </summary>
        private static string FormatHotkey(string modifiers, string key)
        {
            var parts = new List<string>();
            foreach (var m in modifiers.Split(',', System.StringSplitOptions.RemoveEmptyEntries))
            {
                parts.Add(m.Trim() switch
                {
                    "Control" => "Strg",
                    "Alt" => "Alt",
                    "Shift" => "Umschalt",
                    "Win" => "Win",
                    _ => m
                });
            }
            parts.Add(key);
            return string.Join(" + ", parts);
        }

        private void UpdateHotkeyLabels()
        {
            HotkeyBox.Text = FormatHotkey(_modifiers, _key);
            SnippetHotkeyBox.Text = FormatHotkey(_snippetModifiers, _snippetKey);
        }

        /// <summary>
        /// Shared by both hotkey boxes: the box whose Tag is "snippet" edits the snippet hotkey,
        /// and any other box edits the main one. Every key is marked handled so nothing is typed
        /// into the box.
        /// </summary>
        private void HotkeyBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            bool isSnippet = (sender as FrameworkElement)?.Tag as string == "snippet";

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt
                or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
            {
                return; // modifier-only press – wait for the actual key
            }

            // Only Control, Alt and Shift are captured; Win is never recorded here, though a
            // stored Win modifier is still displayed by FormatHotkey.
            var modsList = new List<string>();
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) modsList.Add("Control");
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) modsList.Add("Alt");
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) modsList.Add("Shift");
            if (modsList.Count == 0 && key != Key.PrintScreen)
            {
                return; // need at least one modifier, except for a plain Print key
            }

            string modifiers = string.Join(",", modsList);
            // Print is stored as "PrintScreen"; other keys use the upper-cased enum name, e.g.
            // Key.F5 gives "F5" and Key.D1 gives "D1".
            string keyName = key == Key.PrintScreen ? "PrintScreen" : key.ToString().ToUpperInvariant();

            // Guard against both hotkeys ending up on the same combination; the two
            // registrations would otherwise fight over the OS-level hotkey slot.
            bool conflict = isSnippet
                ? modifiers == _modifiers && keyName == _key
                : modifiers == _snippetModifiers && keyName == _snippetKey;
            // On a clash both stored hotkeys stay unchanged and only a toast is shown.
            if (conflict)
            {
                Services.ToastService.Show(this, "Dieser Hotkey ist bereits für die andere Funktion vergeben.", 2.2);
                return;
            }

            if (isSnippet)
            {
                _snippetModifiers = modifiers;
                _snippetKey = keyName;
            }
            else
            {
                _modifiers = modifiers;
                _key = keyName;
            }
            UpdateHotkeyLabels();
        }

        private void ChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            using var dialog = new Forms.FolderBrowserDialog { SelectedPath = FolderBox.Text };
            if (dialog.ShowDialog() == Forms.DialogResult.OK)
            {
                FolderBox.Text = dialog.SelectedPath;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Hotkey fields and control values reach the settings object only here, so Cancel leaves
        /// the loaded settings untouched. IsChecked == true maps an unset checkbox to false.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            _settings.Modifiers = _modifiers;
            _settings.Key = _key;
            _settings.SnippetModifiers = _snippetModifiers;
            _settings.SnippetKey = _snippetKey;
            _settings.SaveFolder = FolderBox.Text;
            _settings.AutoCopyToClipboard = AutoCopyCheck.IsChecked == true;
            _settings.AutoSaveToFolder = AutoSaveCheck.IsChecked == true;
            SettingsService.Save(_settings);
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }
    }
}
