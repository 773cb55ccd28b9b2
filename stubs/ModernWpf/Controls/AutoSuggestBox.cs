// Stand-in for ModernWpfUI's AutoSuggestBox (the package is not served here): an editable ComboBox that filters
// its items by the typed text, opens its list while typing, and raises TextChanged and SuggestionChosen.
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls;

public class AutoSuggestBox : ComboBox
{
    private TextBox? _textBox;

    public AutoSuggestBox()
    {
        IsEditable = true;
        IsTextSearchEnabled = false;
    }

    public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxTextChangedEventArgs>? TextChanged;

    public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxSuggestionChosenEventArgs>? SuggestionChosen;

    public bool IsSuggestionListOpen
    {
        get => IsDropDownOpen;
        set => SetCurrentValue(IsDropDownOpenProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _textBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property != TextProperty)
            return;

        // Typing away from a chosen item drops the selection, so choosing that item again raises SuggestionChosen again.
        if (SelectedItem is not null && Convert.ToString(SelectedItem) != Text)
            SelectedIndex = -1;

        ApplyFilter();

        if (_textBox is { IsKeyboardFocused: true } box && !IsDropDownOpen && !Items.IsEmpty)
        {
            // Opening the drop-down selects all text; put the caret back so the next key does not overwrite it.
            int caret = box.CaretIndex;
            IsDropDownOpen = true;
            box.Select(caret, 0);
        }

        TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs());
    }

    protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
    {
        base.OnItemsSourceChanged(oldValue, newValue);
        ApplyFilter();
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is { } item)
            SuggestionChosen?.Invoke(this, new AutoSuggestBoxSuggestionChosenEventArgs(item));
    }

    private void ApplyFilter()
    {
        string text = Text;
        Items.Filter = string.IsNullOrEmpty(text)
            ? null
            : item => Convert.ToString(item)?.Contains(text, StringComparison.CurrentCultureIgnoreCase) == true;
    }
}

public class AutoSuggestBoxTextChangedEventArgs : EventArgs
{
}

public class AutoSuggestBoxSuggestionChosenEventArgs : EventArgs
{
    public AutoSuggestBoxSuggestionChosenEventArgs(object selectedItem) => SelectedItem = selectedItem;

    public object SelectedItem { get; }
}
