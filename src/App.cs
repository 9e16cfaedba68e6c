using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Schnapp.Interop;
using Schnapp.Services;
using Schnapp.Views;
using Forms = System.Windows.Forms;

namespace Schnapp;

/// <summary>
/// Runs without a main window: a tray icon with its menu, and the two global hotkeys, which
/// arrive as WM_HOTKEY at a message-only window.
/// </summary>
internal sealed class App : Application
{
    private const int CaptureHotkeyId = 1;
    private const int SnippetHotkeyId = 2;
    private static readonly nint HWND_MESSAGE = -3;
    private const ushort VK_CONTROL = 0x11;
    private const ushort VK_V = 0x56;

    private Forms.NotifyIcon _trayIcon = null!;
    private HwndSource _hotkeySink = null!;

    [STAThread]
    public static void Main()
    {
        new App { ShutdownMode = ShutdownMode.OnExplicitShutdown }.Run();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        _hotkeySink = new HwndSource(0, 0, 0, 0, 0, "Hotkeys", HWND_MESSAGE);
        _hotkeySink.AddHook(WndProc);
        RegisterHotkeys();

        var menu = new Forms.ContextMenuStrip();
        menu.Items.Add("Screenshot aufnehmen", null, (_, _) => Capture());
        menu.Items.Add("Textbausteine verwalten", null, (_, _) => OpenSnippetFile());
        menu.Items.Add("Einstellungen", null, (_, _) => OpenSettings());
        menu.Items.Add("Beenden", null, (_, _) => Quit());
        _trayIcon = new Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = "Screenshots und Textbausteine",
            ContextMenuStrip = menu,
            Visible = true
        };
    }

    private void RegisterHotkeys()
    {
        var settings = SettingsService.Load();
        Register(CaptureHotkeyId, settings.Modifiers, settings.Key);
        Register(SnippetHotkeyId, settings.SnippetModifiers, settings.SnippetKey);
    }

    private void Register(int id, string modifiers, string key)
    {
        var mods = string.IsNullOrEmpty(modifiers) ? Interop.ModifierKeys.None : Enum.Parse<Interop.ModifierKeys>(modifiers);
        // Key names are stored upper-case ("OEMPLUS"), so they are parsed ignoring case.
        int vk = KeyInterop.VirtualKeyFromKey(Enum.Parse<Key>(key, ignoreCase: true));
        NativeMethods.RegisterHotKey(_hotkeySink.Handle, id, mods, (uint)vk);
    }

    private void UnregisterHotkeys()
    {
        NativeMethods.UnregisterHotKey(_hotkeySink.Handle, CaptureHotkeyId);
        NativeMethods.UnregisterHotKey(_hotkeySink.Handle, SnippetHotkeyId);
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg != NativeMethods.WM_HOTKEY) return nint.Zero;
        if (wParam == CaptureHotkeyId) Capture();
        else if (wParam == SnippetHotkeyId) ShowSnippets();
        handled = true;
        return nint.Zero;
    }

    private static void Capture()
    {
        NativeMethods.GetCursorPos(out POINT cursor);
        var monitor = MonitorInfo.FromPoint(cursor);
        var overlay = new CaptureOverlayWindow(monitor);
        overlay.ShowDialog();
        if (overlay.Result is not { } image) return;

        var settings = SettingsService.Load();
        if (settings.AutoCopyToClipboard) Clipboard.SetImage(image);
        if (settings.AutoSaveToFolder) EditorWindow.SavePng(image, settings.SaveFolder);
        new EditorWindow(image, monitor.DpiScale).Show();
    }

    /// <summary>
    /// The window that had the focus gets it back once the palette has closed, and the chosen
    /// text is pasted there with Ctrl+V.
    /// </summary>
    private static void ShowSnippets()
    {
        nint target = NativeMethods.GetForegroundWindow();
        NativeMethods.GetCursorPos(out POINT cursor);
        var palette = new SnippetPaletteWindow(SnippetService.Load(), new System.Drawing.Point(cursor.X, cursor.Y), MonitorInfo.FromPoint(cursor));
        string? chosen = null;
        palette.SnippetChosen += text => chosen = text;
        palette.Closed += (_, _) =>
        {
            if (chosen is null) return;
            Clipboard.SetText(chosen);
            NativeMethods.SetForegroundWindow(target);
            SendCtrlV();
        };
        palette.Show();
        palette.Activate();
    }

    private static void SendCtrlV()
    {
        var inputs = new INPUT[4];
        ushort[] keys = { VK_CONTROL, VK_V, VK_V, VK_CONTROL };
        for (int i = 0; i < inputs.Length; i++)
        {
            inputs[i].Type = NativeMethods.INPUT_KEYBOARD;
            inputs[i].Ki.Vk = keys[i];
            inputs[i].Ki.Flags = i < 2 ? 0 : NativeMethods.KEYEVENTF_KEYUP;
        }
        NativeMethods.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
    }

    private static void OpenSnippetFile()
    {
        SnippetService.EnsureFile();
        Process.Start(new ProcessStartInfo(SnippetService.FilePath) { UseShellExecute = true });
    }

    private void OpenSettings()
    {
        if (new SettingsWindow().ShowDialog() != true) return;
        UnregisterHotkeys();
        RegisterHotkeys();
    }

    private void Quit()
    {
        UnregisterHotkeys();
        _trayIcon.Visible = false;
        _trayIcon.Dispose();
        Shutdown();
    }
}
