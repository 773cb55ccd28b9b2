/*
 * Sets a window's WPF render mode from the UseHWAcceleration setting, software-only when it is
 * off; does nothing before an HwndSource exists.
 */
using System.Windows;
using System.Windows.Interop;

namespace BRISALIO.Client.Windows;

internal static class WindowHelper
{
	public static void SetHWAcceleration(this Window window)
	{
		if (PresentationSource.FromVisual(window) is HwndSource hwndSource)
			hwndSource.CompositionTarget.RenderMode = Settings.Default.UseHWAcceleration
				? RenderMode.Default
				: RenderMode.SoftwareOnly;
	}
}
