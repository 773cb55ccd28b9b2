/*
 * The combo box lists the canvas's train numbers in semi-numeric order. Search looks up the typed
 * number in App.ClientData.Trains and asks the canvas to show every match. On success the dialog
 * closes with DialogResult true. Otherwise a message explains why, and the dialog stays open for
 * another try.
 */
using System.Windows;
using BRISALIO.Client.Controls;
using BRISALIO.Client.Localization;

namespace BRISALIO.Client.Windows;

/// <summary>
/// Finds a train of the panel by its number, and brings it into view on the panel's graph, highlighted.
/// </summary>
public partial class SearchWindow : Window
{
    private readonly BRISALIOCanvas _canvas;

    public SearchWindow(BRISALIOCanvas canvas)
    {
        InitializeComponent();
        _canvas = canvas;
        TrainNumber.ItemsSource = canvas.TrainNumbers.Order(new SemiNumericComparer()).ToList();
    }

    private void Search_Click(object sender, RoutedEventArgs e)
    {
        string number = TrainNumber.Text.Trim();
        List<ulong> found;
        bool hasTimetable;
        // The read lock is held only while the IDs and the timetable flag are copied into locals.
        // The canvas call and the message box then run after the lock is released.
        App.ClientData.TrainsLock.EnterReadLock();
        try
        {
            // The match ignores case, and several trains can share a number. For example, typing
            // "12345" finds trains numbered "12345" and "12345" alike, and all their IDs go to
            // ShowTrain.
            var trains = App.ClientData.Trains.Where(x => string.Equals(x.Number, number, StringComparison.OrdinalIgnoreCase)).ToList();
            found = trains.Select(x => x.ID).ToList();
            hasTimetable = trains.Any(x => x.TimetableStops.Count > 0);
        }
        finally
        {
            App.ClientData.TrainsLock.ExitReadLock();
        }

        // The checks run in order: no match, then no match with timetable stops, and only then the
        // canvas. A null result from ShowTrain means the trains were shown.
        string? error = found.Count == 0 ? Strings.TrainNotFound
            : !hasTimetable ? Strings.TrainHasNoTT
            : _canvas.ShowTrain(found);
        if (error == null)
        {
            DialogResult = true;
            return;
        }

        MessageBox.Show(this, error, Strings.SearchTrain, MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
