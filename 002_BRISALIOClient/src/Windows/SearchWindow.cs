using System.Windows;
using BRISALIO.Client.Controls;

namespace BRISALIO.Client.Windows;

/// <summary>
/// Finds a train of the panel by its number.
/// </summary>
public class SearchWindow : Window
{
    public SearchWindow(BRISALIOCanvas canvas)
    {
    }
}
