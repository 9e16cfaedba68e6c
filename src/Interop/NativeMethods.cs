/*
 * Declares the Win32 calls, constants and structs the program uses for window enumeration and
 * bounds, monitor DPI, global hotkeys, focus and synthetic key presses. The structs use sequential
 * layout so their fields line up with the native ones.
 */
using System;
using System.Runtime.InteropServices;

namespace Schnapp.Interop;

/// <summary>
/// Return true to keep EnumWindows going, false to stop it.
/// </summary>
internal delegate bool EnumWindowsProc(nint hWnd, nint lParam);

/// <summary>
/// Bit values for RegisterHotKey, combined with |; the name matches
/// System.Windows.Input.ModifierKeys, so a file importing both namespaces must qualify it.
/// </summary>
[Flags]
internal enum ModifierKeys : uint
{
    None = 0,
    Alt = 0x0001,
    Control = 0x0002,
    Shift = 0x0004,
    Win = 0x0008
}

[StructLayout(LayoutKind.Sequential)]
internal struct POINT
{
    public int X;
    public int Y;
}

[StructLayout(LayoutKind.Sequential)]
internal struct RECT
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;

    /// <summary>
    /// Right and Bottom are exclusive, so Left 10 and Right 110 give Width 100.
    /// </summary>
    public int Width => Right - Left;
    public int Height => Bottom - Top;
}

[StructLayout(LayoutKind.Sequential)]
internal struct KEYBDINPUT
{
    public ushort Vk;
    public ushort Scan;
    public uint Flags;
    public uint Time;
    public nint ExtraInfo;
}

[StructLayout(LayoutKind.Sequential)]
internal struct INPUT
{
    /// <summary>
    /// Must be INPUT_KEYBOARD for Ki to be read.
    /// </summary>
    public uint Type;
    public KEYBDINPUT Ki;
    // The native union is as large as MOUSEINPUT, eight bytes more than KEYBDINPUT; SendInput
    // rejects a smaller cbSize.
    private readonly uint _padding1;
    private readonly uint _padding2;
}

internal static class NativeMethods
{
    public const int GWL_EXSTYLE = -20;
    public const int WS_EX_TOOLWINDOW = 0x00000080;
    public const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;
    public const int WM_HOTKEY = 0x0312;
    public const uint INPUT_KEYBOARD = 1;
    public const uint KEYEVENTF_KEYUP = 0x0002;

    [DllImport("user32.dll")]
    public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);

    [DllImport("user32.dll")]
    public static extern bool IsWindowVisible(nint hWnd);

    [DllImport("user32.dll")]
    public static extern int GetWindowLong(nint hWnd, int nIndex);

    [DllImport("dwmapi.dll")]
    public static extern int DwmGetWindowAttribute(nint hwnd, int dwAttribute, out int pvAttribute, int cbAttribute);

    [DllImport("dwmapi.dll")]
    public static extern int DwmGetWindowAttribute(nint hwnd, int dwAttribute, out RECT pvAttribute, int cbAttribute);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern int GetWindowTextLength(nint hWnd);

    /// <summary>
    /// nMaxCount counts the terminating null, so the buffer needs GetWindowTextLength plus one.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern int GetWindowText(nint hWnd, System.Text.StringBuilder lpString, int nMaxCount);

    [DllImport("user32.dll")]
    public static extern bool GetWindowRect(nint hWnd, out RECT lpRect);

    [DllImport("user32.dll")]
    public static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("user32.dll")]
    public static extern nint MonitorFromPoint(POINT pt, uint dwFlags);

    [DllImport("shcore.dll")]
    public static extern int GetDpiForMonitor(nint hmonitor, int dpiType, out uint dpiX, out uint dpiY);

    /// <summary>
    /// A registered hotkey posts WM_HOTKEY to hWnd with id in wParam; the same id is passed to
    /// UnregisterHotKey.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern bool RegisterHotKey(nint hWnd, int id, ModifierKeys fsModifiers, uint vk);

    [DllImport("user32.dll")]
    public static extern bool UnregisterHotKey(nint hWnd, int id);

    [DllImport("user32.dll")]
    public static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(nint hWnd);

    /// <summary>
    /// cbSize must be the marshalled size of INPUT, and the return is how many inputs were
    /// injected; one key press is a plain INPUT followed by one with KEYEVENTF_KEYUP.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
}
