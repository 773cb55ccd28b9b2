using System.Windows.Controls;

namespace BRISALIO.Client.Localization;

/// <summary>
/// A language of the settings' language list; an empty culture stands for the system's language.
/// </summary>
public class LanguageComboBoxItem : ComboBoxItem
{
    public string Culture { get; set; } = string.Empty;
}
