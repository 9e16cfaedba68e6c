using System;
using System.Runtime.InteropServices;

namespace Schnapp.Interop;

internal delegate bool EnumWindowsProc(nint hWnd, nint lParam);

/// <summary>
/// Values are bit flags and may be combined, for example Control | Shift is 0x0006.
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

/// <summary>
/// Sequential layout keeps X then Y in order so the struct matches two consecutive native ints.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct POINT
{
    public int X;
    public int Y;
}
