/*
 * Shows live load figures in a small, topmost tool window owned by the main window: a two-column
 * grid gets one label/value row per figure, and Refresh fills the value cells from the main
 * window's managers. Set finds a cell by the label text that AddRow stored, so every label must be
 * added before it is set. The one-second timer runs only while the window is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Qualadex.Resources.i18n;
using RemoteCollaboration;

namespace Qualadex.Performance
{
    /// <summary>
    /// Small tool window (Ctrl+I) with the app's load: input devices, pages, strokes and their points, undo
    /// actions, queued remote messages and the network latency. Refreshed every second while shown.
    /// </summary>
    public class PerformanceMeasuresView : Window
    {
        private readonly MainWindow _window;
        private readonly DispatcherTimer _refreshTimer;
        /// <summary>
        /// Keyed by the localized label text; if two rows had the same text, the later row would
        /// take over the key and the earlier value cell would never be updated.
        /// </summary>
        private readonly Dictionary<string, TextBlock> _values = new Dictionary<string, TextBlock>();
        private readonly Grid _grid;

        public PerformanceMeasuresView(MainWindow window)
        {
            _window = window;
            this.Owner = window;
            this.Title = Tx.PerformanceView_Header_Performance;
            this.Width = 300;
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.Topmost = true;

            _grid = new Grid { Margin = new Thickness(10) };
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            this.AddRow(Tx.PerformanceView_InkInputDevices);
            this.AddRow(Tx.PerformanceView_Pages);
            this.AddRow(Tx.PerformanceView_Strokes);
            this.AddRow(Tx.PerformanceView_StrokePoints);
            this.AddRow(Tx.PerformanceView_UndoActions);
            this.AddRow(Tx.PerformanceView_QueuedMessages);
            this.AddRow(Tx.PerformanceView_NetworkLatencyAverage);
            this.Content = _grid;

            _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _refreshTimer.Tick += (s, e) => this.Refresh();
            this.IsVisibleChanged += (s, e) =>
            {
                // Refreshing at once means the values do not sit at "-" or stay stale for the
                // first timer interval.
                if (this.IsVisible)
                {
                    this.Refresh();
                    _refreshTimer.Start();
                }
                else
                {
                    _refreshTimer.Stop();
                }
            };
            // Closing only hides the window, so Ctrl+I can show it again.
            this.Closing += (s, e) =>
            {
                // This only cancels while the main window is visible; otherwise the close goes
                // ahead.
                if (_window.IsVisible)
                {
                    e.Cancel = true;
                    this.Hide();
                }
            };
        }

        private void AddRow(string label)
        {
            // The new row's index is the current row count, so rows appear in the order AddRow is
            // called, starting at row 0.
            int row = _grid.RowDefinitions.Count;
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var name = new TextBlock { Text = label, Margin = new Thickness(0, 2, 10, 2) };
            var value = new TextBlock { Text = "-", Margin = new Thickness(0, 2, 0, 2), HorizontalAlignment = HorizontalAlignment.Right, FontFamily = new FontFamily("Consolas") };
            Grid.SetRow(name, row);
            Grid.SetRow(value, row);
            Grid.SetColumn(value, 1);
            _grid.Children.Add(name);
            _grid.Children.Add(value);
            _values[label] = value;
        }

        private void Set(string label, object value)
        {
            // A null value, such as a count read through a missing manager, shows as "-".
            _values[label].Text = value?.ToString() ?? "-";
        }

        private void Refresh()
        {
            this.Set(Tx.PerformanceView_InkInputDevices, _window.InkInputManager?.Devices.Count());
            this.Set(Tx.PerformanceView_Pages, _window.ViewModel?.Pages.Count);

            var strokes = _window.Session?.SessionModel?.WhiteboardModel?.Strokes;
            this.Set(Tx.PerformanceView_Strokes, strokes?.Count);
            // A stroke with null Points counts as 0, so strokes with 3, null and 5 points give 8.
            this.Set(Tx.PerformanceView_StrokePoints, strokes?.Sum(s => s.Points?.Count ?? 0));

            this.Set(Tx.PerformanceView_UndoActions, _window.HistoryManager?.History?.OperationHistory.Count);
            // The fallback of 0 shows a missing queue as 0 rather than "-".
            this.Set(Tx.PerformanceView_QueuedMessages, _window.RemoteSketchAdapter?.RemoteQueue?.UnsentCount ?? 0);
            // Math.Round rounds halves to even, so an average of 12.5 ms shows as 12 and 13.5 ms
            // shows as 14.
            this.Set(Tx.PerformanceView_NetworkLatencyAverage,
                string.Format(Tx.PerformanceView_NetworkLatencyAverage_XMilliseconds, Math.Round(RemoteQueueStatistics.Instance.TotalAverageLatency)));
        }
    }
}
