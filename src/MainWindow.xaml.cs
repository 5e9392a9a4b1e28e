/*
 * Lists entries from every Windows event log the machine exposes in a WPF window, filtered by
 * message text and entry type. The search reads the filter controls on the UI thread, then scans
 * all logs on a worker thread. Each match is marshalled back through the Dispatcher into the bound
 * collection. Selecting a row shows its message in the rich text box, with the search text
 * highlighted. Column widths are recomputed whenever the list view resizes.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SwatLogSweep {
    public partial class MainWindow : Window {
        /// <summary>
        /// Bound as the list view's ItemsSource, so it is only changed through the Dispatcher,
        /// including from the search worker.
        /// </summary>
        private readonly ObservableCollection<EventLogItem> searchResults = new ObservableCollection<EventLogItem>();

        public MainWindow() {
            InitializeComponent();
            InitializeEventHandlers();
            lvEvents.ItemsSource = searchResults;
        }

        private void InitializeEventHandlers() {
            searchButton.Click += SearchButton_Click;
            lvEvents.SelectionChanged += LvEvents_SelectionChanged;
            lvEvents.SizeChanged += LvEvents_SizeChanged;
        }

        /// <summary>
        /// Pins each column at its current rendered width and replaces its header template with an
        /// empty DataTemplate.
        /// </summary>
        private void DisableColumnResizing(object sender, RoutedEventArgs e) {
            if (sender is ListView listView && listView.View is GridView gridView) {
                foreach (var column in gridView.Columns) {
                    column.Width = column.ActualWidth;
                    column.HeaderTemplate = new DataTemplate();
                }
            }
        }

        /// <summary>
        /// Requires a GridView with at least four columns. The width minus the scroll bar is split
        /// 25/12.5/12.5/50 percent; for example, 817 wide with a 17 pixel scroll bar gives 200,
        /// 100, 100 and 400+10.
        /// </summary>
        private void LvEvents_SizeChanged(object sender, SizeChangedEventArgs e) {
            var listView = sender as ListView;
            var gridView = listView.View as GridView;

            double totalListViewWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            double dateTimeColWidth = totalListViewWidth * 0.25;
            double eventIdColWidth = totalListViewWidth * 0.125;
            double typeColWidth = totalListViewWidth * 0.125;
            double messageColWidth = totalListViewWidth * 0.5;

            gridView.Columns[0].Width = dateTimeColWidth;
            gridView.Columns[1].Width = eventIdColWidth;
            gridView.Columns[2].Width = typeColWidth;
            gridView.Columns[3].Width = messageColWidth + 10;
        }

        private async void SearchButton_Click(object sender, RoutedEventArgs e) {
            await PerformSearch();
        }

        private void LvEvents_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (lvEvents.SelectedItem is EventLogItem selectedEntry) {
                UpdateEventDetails(selectedEntry);
            }
        }

        /// <summary>
        /// Gives the last column whatever width the other columns leave, clamped at zero; for
        /// example, 800 available with 200+100+100 used leaves 400.
        /// </summary>
        private void UpdateListViewColumnWidths() {
            if (lvEvents.View is GridView gridView) {
                double totalWidth = lvEvents.ActualWidth - SystemParameters.VerticalScrollBarWidth;
                for (int i = 0; i < gridView.Columns.Count - 1; i++) {
                    totalWidth -= gridView.Columns[i].ActualWidth;
                }
                gridView.Columns[gridView.Columns.Count - 1].Width = Math.Max(totalWidth, 0);
            }
        }

        private async Task PerformSearch() {
            // All control values are captured here on the UI thread because the worker below
            // cannot read WPF controls.
            string searchText = searchTextBox.Text.ToLower().Trim();
            bool warningChecked = checkWarning.IsChecked ?? false;
            bool errorChecked = checkError.IsChecked ?? false;
            bool informationChecked = checkInformation.IsChecked ?? false;

            searchResults.Clear();
            // Disabled so a second click cannot start an overlapping search; the finally block
            // re-enables it even when the search throws.
            searchButton.IsEnabled = false;

            try {
                await Task.Run(() => {
                    EventLog[] logs = EventLog.GetEventLogs();
                    foreach (var log in logs) {
                        // The per-log catch lets one unreadable log raise a warning without
                        // stopping the scan of the remaining logs.
                        try {
                            foreach (EventLogEntry entry in log.Entries) {
                                if (IsEntryMatchingCriteria(entry, searchText, warningChecked, errorChecked, informationChecked)) {
                                    AddSearchResult(entry);
                                }
                            }
                        } catch (Exception ex) {
                            // Invoke blocks the worker until the warning box is dismissed, so the
                            // scan pauses while the box is open.
                            Dispatcher.Invoke(() => {
                                MessageBox.Show($"Error accessing log {log.LogDisplayName}: {ex.Message}", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            });
                        }
                    }
                });
            } catch (Exception ex) {
                MessageBox.Show($"An error occurred while searching: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            } finally {
                searchButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// An empty search text matches every message. If no checkbox is checked, every entry type
        /// passes. For example, with only Error checked, a Warning entry fails typeMatch and is
        /// rejected. Entry types other than these three pass only when no box is checked.
        /// </summary>
        private bool IsEntryMatchingCriteria(EventLogEntry entry, string searchText, bool warningChecked, bool errorChecked, bool informationChecked) {
            bool textMatch = string.IsNullOrEmpty(searchText) || entry.Message.ToLower().Contains(searchText);
            bool typeMatch = (warningChecked && entry.EntryType == EventLogEntryType.Warning) ||
                             (errorChecked && entry.EntryType == EventLogEntryType.Error) ||
                             (informationChecked && entry.EntryType == EventLogEntryType.Information);
            return textMatch && (!(warningChecked || errorChecked || informationChecked) || typeMatch);
        }

        private void AddSearchResult(EventLogEntry entry) {
            // Invoke is synchronous, so the worker waits for each add to finish on the UI thread.
            Dispatcher.Invoke(() => {
                searchResults.Add(new EventLogItem {
                    DateTime = entry.TimeGenerated,
                    EventID = entry.InstanceId,
                    Source = entry.Source,
                    Type = entry.EntryType.ToString(),
                    Category = entry.Category ?? "N/A",
                    Message = entry.Message
                });
            });
        }

        private void UpdateEventDetails(EventLogItem selectedEntry) {
            eventDetailsRichTextBox.Document.Blocks.Clear();
            eventDetailsRichTextBox.Document.Blocks.Add(new Paragraph(new Run(selectedEntry.Message)));
            // Passes the raw box text rather than the lowered, trimmed search string, relying on
            // the case-insensitive comparison in the highlighter.
            HighlightSearchTextInRichTextBox(selectedEntry.Message, searchTextBox.Text);
        }

        private void HighlightSearchTextInRichTextBox(string text, string searchText) {
            if (string.IsNullOrEmpty(searchText)) return;

            TextRange textRange = new TextRange(eventDetailsRichTextBox.Document.ContentStart, eventDetailsRichTextBox.Document.ContentEnd);
            // Walks the document one context position at a time. At each position it searches the
            // text from there to the end of the current run and highlights the first
            // case-insensitive match found.
            TextPointer currentPointer = textRange.Start.GetInsertionPosition(LogicalDirection.Forward);

            while (currentPointer != null) {
                string textInRun = currentPointer.GetTextInRun(LogicalDirection.Forward);
                // Runs that are empty or only whitespace are skipped.
                if (!string.IsNullOrWhiteSpace(textInRun)) {
                    int indexInRun = textInRun.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
                    if (indexInRun != -1) {
                        TextPointer start = currentPointer.GetPositionAtOffset(indexInRun, LogicalDirection.Forward);
                        TextPointer end = start.GetPositionAtOffset(searchText.Length, LogicalDirection.Forward);
                        TextRange range = new TextRange(start, end);
                        range.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                        range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                    }
                }
                currentPointer = currentPointer.GetNextContextPosition(LogicalDirection.Forward);
            }
        }
    }
}
