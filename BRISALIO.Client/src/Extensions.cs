using System.Diagnostics;
using System.Windows;
using BRISALIO.Client.Localization;
using BRISALIO.Client.Models;
using Microsoft.Web.WebView2.Core;

namespace BRISALIO.Client;

internal static class Extensions
{
    public static void OpenURL(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    public static bool IsWebView2Installed()
    {
        try
        {
            return CoreWebView2Environment.GetAvailableBrowserVersionString() != null;
        }
        catch (WebView2RuntimeNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// The bounds of the box that holds both points.
    /// </summary>
    public static (double left, double right, double top, double bottom) GetExtremes(Point start, Point end)
    {
        return (Math.Min(start.X, end.X), Math.Max(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.Y, end.Y));
    }

    /// <summary>
    /// The y at <paramref name="x"/> of the line from (left, top) to (right, bottom).
    /// </summary>
    public static double Interpolate(double x, double left, double right, double top, double bottom)
    {
        return top + (x - left) * (bottom - top) / (right - left);
    }

    public static bool GetFlag(this byte flags, int bit) => (flags & (1 << bit)) != 0;

    public static int Clamp(this int value, int min, int max) => Math.Clamp(value, min, max);

    public static string GetUserRoleString(this UserRole role) => role switch
    {
        UserRole.Banned => Strings.UserRoleBanned,
        UserRole.AnonymousUser => Strings.UserRoleAnonymous,
        UserRole.BasicUser => Strings.UserRoleBasic,
        UserRole.Dispatcher => Strings.UserRoleDispatcher,
        UserRole.Supervisor => Strings.UserRoleSupervisor,
        UserRole.SystemManager => Strings.UserRoleSystemManager,
        UserRole.Administrator => Strings.UserRoleAdmin,
        _ => role.ToString(),
    };

    public static string GetUserRoleString(this UserRole? role) => role?.GetUserRoleString() ?? string.Empty;

    public static string GetString(this ApiResponse response) => $"{response} ({(byte)response})";

    /// <summary>
    /// The station of the nearest event from <paramref name="index"/> on, going forward or back, that stands and
    /// names a station; null where there is none.
    /// </summary>
    public static int? GetNextStationID(this List<TrainEvent> events, int index, bool forward)
    {
        for (int i = index; i >= 0 && i < events.Count; i += forward ? 1 : -1)
        {
            if (events[i].StationID != null && !events[i].IsRevoked)
                return events[i].StationID;
        }
        return null;
    }
}
