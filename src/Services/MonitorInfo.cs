using System.Drawing;
using Schnapp.Interop;

namespace Schnapp.Services;

/// <summary>
/// Bounds are in physical pixels; DpiScale is the monitor's effective DPI divided by 96.
/// </summary>
internal sealed record MonitorInfo(Rectangle Bounds, double DpiScale)
{
    private const uint MONITOR_DEFAULTTONEAREST = 2;
    private const int MDT_EFFECTIVE_DPI = 0;

    public static MonitorInfo FromPoint(POINT point)
    {
        var bounds = System.Windows.Forms.Screen.FromPoint(new Point(point.X, point.Y)).Bounds;
        nint monitor = NativeMethods.MonitorFromPoint(point, MONITOR_DEFAULTTONEAREST);
        double scale = NativeMethods.GetDpiForMonitor(monitor, MDT_EFFECTIVE_DPI, out uint dpiX, out _) == 0 ? dpiX / 96.0 : 1.0;
        return new MonitorInfo(bounds, scale);
    }
}
