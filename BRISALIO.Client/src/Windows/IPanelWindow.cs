using BRISALIO.Client.Pages;

namespace BRISALIO.Client.Windows;

/// <summary>
/// A window that shows a panel.
/// </summary>
internal interface IPanelWindow
{
    void LoadPanel(RoutePage route, bool created);
}
