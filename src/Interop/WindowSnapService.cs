using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace Schnapp.Interop;

/// <summary>
/// Enumerates visible top-level windows to provide automatic,
/// Snipping-Tool-like "window under the cursor" snapping while dragging.
/// Rectangles are reported in screen coordinates.
/// </summary>
internal sealed class WindowSnapService
{
    private const int DWMWA_CLOAKED = 14;

    private readonly List<Rectangle> _windowRects = new();
    private readonly HashSet<nint> _ignoredHandles = new();

    /// <summary>Don't snap to this window (e.g. our own overlay).</summary>
    public void IgnoreWindow(nint hwnd) => _ignoredHandles.Add(hwnd);

    /// <summary>Rebuild the list of candidate window rectangles, top-most window first.</summary>
    public void Refresh()
    {
        _windowRects.Clear();
        // EnumWindows calls back synchronously, so the list is complete once this returns. Its
        // Z-order (topmost first) is the order FindWindowAt depends on.
        NativeMethods.EnumWindows(EnumCallback, nint.Zero);
    }

    private bool EnumCallback(nint hWnd, nint lParam)
    {
        // Returning true keeps enumeration going; returning false would stop it and drop every
        // window below this one.
        if (_ignoredHandles.Contains(hWnd)) return true;
        if (!NativeMethods.IsWindowVisible(hWnd)) return true;

        // Skip tool windows we don't want to snap to
        int exStyle = NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_EXSTYLE);
        if ((exStyle & NativeMethods.WS_EX_TOOLWINDOW) != 0) return true;

        // Skip cloaked windows (present but not actually shown)
        if (NativeMethods.DwmGetWindowAttribute(hWnd,
                DWMWA_CLOAKED, out int cloaked,
                sizeof(int)) == 0 && cloaked != 0)
        {
            return true;
        }

        // Requires a window title
        int titleLen = NativeMethods.GetWindowTextLength(hWnd);
        if (titleLen == 0) return true;
        var sb = new StringBuilder(titleLen + 1);
        NativeMethods.GetWindowText(hWnd, sb, sb.Capacity);
        // The title can be cleared between the length query and the read, so the text is checked
        // again.
        if (sb.Length == 0) return true;

        // Prefer extended frame bounds (without the drop shadow), fall back to GetWindowRect
        if (NativeMethods.DwmGetWindowAttribute(hWnd, NativeMethods.DWMWA_EXTENDED_FRAME_BOUNDS,
                out RECT rect, Marshal.SizeOf<RECT>()) != 0)
        {
            if (!NativeMethods.GetWindowRect(hWnd, out rect)) return true;
        }

        // Filters out slivers and minimized windows parked off-screen, which would otherwise
        // capture the snap.
        if (rect.Width < 20 || rect.Height < 20) return true;

        _windowRects.Add(new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height));
        return true;
    }

    /// <summary>
    /// Find the top-most window rectangle containing the given point
    /// (given in screen coordinates).
    /// </summary>
    public Rectangle? FindWindowAt(Point virtualScreenPoint)
    {
        // Windows are stored in EnumWindows order, which is top-to-bottom Z-order, so the first
        // rectangle that contains the point is the window the user sees there. Returns null before
        // any Refresh, or after one that kept no windows.
        foreach (var r in _windowRects)
        {
            if (r.Contains(virtualScreenPoint)) return r;
        }
        return null;
    }
}
