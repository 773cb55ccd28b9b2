/*
 * Creates, opens and saves route panels, and decides which window shows them. New builds panel
 * data from the path chosen in a creation dialog, and Open reads it from an XML file. Both pass
 * the data to OpenPanel, which fills each point's server ID from the client's station list,
 * registers the panel with App.Panels and loads it into the main window, a new PanelWindow or the
 * calling window. SaveAs writes a panel's data with the same XmlSerializer type that Open reads.
 */
namespace BRISALIO.Client
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml.Serialization;
    using BRISALIO.Client.Localization;
    using BRISALIO.Client.Models;
    using BRISALIO.Client.Pages;
    using BRISALIO.Client.Windows;
    using BRISALIO.RestApi;

    internal static class PanelHelper
    {
        public static void New(Window window)
        {
            var dialog = new CreatePanelWindow { Owner = window };
            var result = dialog.ShowDialog();

            // The panel is built only when the dialog was confirmed and returned both a path and a
            // name; in any other case nothing happens.
            if (result == true && dialog.SelectedPath != null && dialog.PanelName != null)
            {
                var points = new List<PanelPoint>();
                foreach (var item in dialog.SelectedPath)
                {
                    // The point type text is converted through PanelPoint.GetPointType, and every
                    // point gets the fixed value 10 as its fourth argument.
                    var point = new PanelPoint(item.Name, item.SimrailID, PanelPoint.GetPointType(item.PointType), 10);
                    points.Add(point);
                }

                var data = new PanelData(dialog.PanelName, points);
                // Passing true marks the panel as newly created, and OpenPanel forwards this flag
                // to LoadPanel.
                OpenPanel(window, data, true);
            }
        }

        public static void Open(Window window)
        {
            var dialog = new OpenFileDialog
            {
                AddExtension = true,
                CheckFileExists = true,
                DefaultExt = ".brisalio",
                Filter = Strings.BrisalioFiles,
                Multiselect = false,
                ShowReadOnly = false,
                Title = Strings.OpenPanelFile
            };

            if (dialog.ShowDialog(window) != true)
            {
                return;
            }

            try
            {
                var serializer = new XmlSerializer(typeof(PanelData));
                using var file = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                // A null result from Deserialize is turned into an exception, so the catch below
                // reports it the same way as a read or format failure.
                var data = (PanelData?)serializer.Deserialize(file)
                    ?? throw new Exception(Strings.EmptyPanelData);

                OpenPanel(window, data, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                string.Format(Strings.FailedToOpenPanel, ex.Message),
                Strings.ApplicationName,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            }
        }

        public static void SaveAs(Window window, RoutePage route)
        {
            var dialog = new SaveFileDialog
            {
                AddExtension = true,
                DefaultExt = ".brisalio",
                Filter = Strings.BrisalioFiles,
                Title = Strings.SavePanelFile,
            };

            // Because route is checked first, no save dialog is shown when there is nothing to
            // save.
            if (route is null || dialog.ShowDialog(window) != true)
            {
                return;
            }

            try
            {
                var serializer = new XmlSerializer(typeof(PanelData));
                // FileMode.Create overwrites an existing file, so the saved panel replaces the
                // file's earlier contents.
                using var file = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                serializer.Serialize(file, route.Data);
                file.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                string.Format(Strings.FailedToSavePanel, ex.Message),
                Strings.ApplicationName,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            }
        }

        private static void OpenPanel(Window window, PanelData data, bool created)
        {
            PreparePanelData(data);

            // The panel is registered with App.Panels before a window is chosen, so that
            // registration happens whichever branch runs.
            var route = App.Panels.OpenPanel(data);

            // An empty main window takes the panel directly. Otherwise the user is asked about a
            // new window unless single panel mode is on. Yes opens a PanelWindow, which is counted
            // in App.OpenedWindows and tracked in App.Window.Windows. No, or single panel mode,
            // replaces the calling window's panel, and that window must implement IPanelWindow for
            // the cast to succeed.
            if (!App.Window.IsPanelOpened)
            {
                App.Window.LoadPanel(route, created);
            }
            else if (!Settings.Default.SinglePanelMode && MessageBox.Show(window, Strings.OpenNewWindow, Strings.ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question) is MessageBoxResult.Yes)
            {
                App.OpenedWindows++;
                var newWindow = new PanelWindow(route);
                App.Window.Windows.Add(newWindow);
                newWindow.Show();
            }
            else
            {
                ( (IPanelWindow)window ).LoadPanel(route, created);
            }
        }
        /// <summary>
        /// Shows the panel in the window's host in place of the panel it showed, which closes.
        /// </summary>
        internal static void ShowPanel(Window window, System.Windows.Controls.ContentControl host, RoutePage route)
        {
            // The route shown before is closed through App.Panels before the new one takes its
            // place. The title then becomes the application name, " - " and the panel name.
            if (host.Content is RoutePage old)
            {
                App.Panels.ClosePanel(old);
            }
            host.Content = route;
            window.Title = Strings.ApplicationName + " - " + route.Data.Name;
        }

        private static void PreparePanelData(PanelData data)
        {
            if (data is null)
            {
                return;
            }

            foreach (var point in data.Points)
            {
                // SingleOrDefault throws if two server stations share a SimrailID, and a point
                // with no matching station gets a null ID.
                point.ID = App.ClientData.ServerStations.SingleOrDefault(x => x.SimrailID == point.SimrailID)?.ID;
            }
        }
    }
}
