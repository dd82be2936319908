/*
 * Shows a session's measurements in a data grid with a fixed time column and one column per scaled
 * value key, plus a number-grid layout that a toggle button switches to. The view model comes from
 * DataContext. The control follows that view model's session controller and measurement collection
 * to add or clear value columns, and it detaches from the previous view model first. Shift+arrow
 * keys extend a row range kept in _startIndex, _stopIndex, _reverse and _lastDirection; unshifted
 * arrows and left clicks reset that state. Copying rewrites each row so the time cell becomes the
 * time and "Time", and each value cell becomes its value and unit, looked up by the key stored in
 * the column.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Seldanor.View.Domain.Session;
using Seldanor.View.GUI.Converters;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.ViewModels;
using IMeasurement = Seldanor.View.Domain.Session.IMeasurement;

namespace Seldanor.View.GUI.Views.MeasurementView
{
    /// <summary>
    /// Interaction logic for MeasurementViewControl.xaml
    /// </summary>
    public partial class MeasurementViewControl : IMeasurementView
    {
        /// <summary>
        /// Direction of the previous Shift+arrow step; None means no range is being extended, so
        /// the next Shift+arrow starts a new one from SelectedIndex.
        /// </summary>
        enum Direction
        {
            None,
            Up,
            Down
        }
        Direction _lastDirection = Direction.None;
	    /// <summary>
	    /// Set when the context menu opens. SetFocusToList reads it to decide whether to reopen the
	    /// menu; arrow, page and Delete keys and left clicks clear it.
	    /// </summary>
	    bool _contextMenuOpened;
        /// <summary>
        /// Set by a preview left mouse down and cleared by the next SetFocusToList, which then does
        /// not reopen the context menu.
        /// </summary>
        bool _leftMouseClick;

        /// <summary>
        /// Range bounds for Shift+arrow selection: the selected rows run from _startIndex - 1 (at
        /// least 0) up to _stopIndex - 1.
        /// </summary>
        int _startIndex;
        int _stopIndex;
        /// <summary>
        /// True while a Shift+arrow step shrinks the range after a change of direction, rather than
        /// growing it.
        /// </summary>
        bool _reverse;

        /// <summary>
        /// Pixels added to the time column's width when the layout switches to the number grid.
        /// </summary>
        const int WidthOfScrollBar = 12;
	    /// <summary>
	    /// Index of the time column in listGrid; SelectExecuted also uses it as the index of the
	    /// first layout column definition.
	    /// </summary>
	    const int MyDateTimeColumn = 0;

        ICommand SelectedAllMeasurements { get; set; }
        /// <summary>
        /// Raised for Up and Down keys, with true for Up, before the selection is moved.
        /// </summary>
        public event EventHandler<bool> UpdateUpDownHandler;

        /// <summary>
        /// Current view model, or null while DataContext is not a MeasurementsViewModel; kept so
        /// its handlers can be detached when DataContext changes.
        /// </summary>
        MeasurementsViewModel _viewModel;

        public MeasurementViewControl()
        {
            InitializeComponent();

            SelectedAllMeasurements = new RelayCommand(param => SelectAllMeasurements());
            // Copy is enabled only when the grid has items and a cell has been right-clicked.
            myCopyCell.Command = new RelayCommand(param => CopySelectedCell(), param => CanCopySelectedCell() );
            _selectAllMenuItem.Command = SelectedAllMeasurements;
            
            toggleButton.SelectExecuted += SelectExecuted;
            // Any column change re-hides the value columns while the number grid is shown.
            listGrid.Columns.CollectionChanged += ColumnsOnCollectionChanged;
            listGrid.SelectionChanged += (sender, args) =>
                                             {
                                                 var grid = (ListViewDataGrid) sender;
                                                 var items = grid.Items;
                                                 // Auto-scroll to the selection only when the last
                                                 // item is a completed measurement.
                                                 if (items.Count > 0 && ((BaseMeasurement) items[items.Count - 1]).Type == MeasurementType.Completed)
                                                 {
                                                     if(listGrid.SelectedItem !=null)
                                                        listGrid.ScrollIntoView(listGrid.SelectedItem);
                                                 }        
                                             };
            // Hands the view model an enumerator over the selected items on every selection
            // change; nothing happens while no view model is set.
            listGrid.SelectionChanged += (sender, args) => _viewModel?.SelectedMeasurementsChanged.Execute(listGrid.SelectedItems.GetEnumerator());
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// A new view model (another session shown in this view) gets the value columns of its
        /// measurements; its session controller and measurement list are followed for more.
        /// </summary>
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the old session first, or its measurements would keep adding columns to
            // this grid.
            if (_viewModel != null)
            {
                _viewModel.SessionController.PropertyChanged -= SessionControllerOnPropertyChanged;
                _viewModel.SessionController.Session.Measurements.CollectionChanged -= MeasurementsOnCollectionChanged;
            }

            _viewModel = DataContext as MeasurementsViewModel;
            // A DataContext of another type leaves the handlers detached and the existing columns
            // in place.
            if (_viewModel == null) return;

            // Columns of the previous session are cleared before the new session's keys are added.
            RemoveValueColumns();
            _viewModel.MeasurementView = this;
            _viewModel.SessionController.PropertyChanged += SessionControllerOnPropertyChanged;
            _viewModel.SessionController.Session.Measurements.CollectionChanged += MeasurementsOnCollectionChanged;
            AddValueColumns(_viewModel.SessionController.Session.Measurements);
        }

        /// <summary>
        /// A bulk load hands its measurements over as SetupColumns (on the dispatcher thread) and
        /// waits for ColumnLoaded before inserting them.
        /// </summary>
        void SessionControllerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SetupColumns") return;
            var sessionController = (SessionController)sender;
            AddValueColumns(sessionController.SetupColumns);
            // Signals the waiting loader that the columns are in the grid.
            sessionController.ColumnLoaded = true;
        }

        void MeasurementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset clears every value column, leaving only the time column.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveValueColumns();
                return;
            }
            // Removed measurements drop no columns; only new items can add columns, and only for
            // keys not shown yet.
            if (e.NewItems != null) AddValueColumns(e.NewItems.Cast<IMeasurement>());
        }

        void RemoveValueColumns()
        {
            // Column 0, the time, stays.
            while (listGrid.Columns.Count > 1)
            {
                listGrid.Columns.RemoveAt(listGrid.Columns.Count - 1);
            }
        }

        /// <summary>
        /// One column per value key not shown yet. The key is kept in HeaderStringFormat, and the
        /// clipboard content of a cell is the key; copying looks the value and unit up by it.
        /// </summary>
        void AddValueColumns(System.Collections.Generic.IEnumerable<IMeasurement> measurements)
        {
            foreach (var measurement in measurements)
            {
                foreach (var measurementValue in measurement.ScaledValues)
                {
                    var key = measurementValue.Key;
                    // The key check makes a key shared by many measurements produce a single
                    // column.
                    if (listGrid.Columns.Any(column => column.HeaderStringFormat == key)) continue;

                    // Label "Voltage" with unit "V" gives "Voltage [V]"; an empty or null unit
                    // gives just "Voltage".
                    var header = string.IsNullOrEmpty(measurementValue.Unit)
                                     ? measurementValue.Label
                                     : measurementValue.Label + " [" + measurementValue.Unit + "]";
                    // The display binding indexes the row item by key, so a row without that key
                    // shows an empty cell.
                    listGrid.Columns.Add(new DataGridTextColumn
                    {
                        Header = new TextBlock { Text = header },
                        HeaderStringFormat = key,
                        Binding = new Binding("[" + key + "].Value"),
                        ClipboardContentBinding = new Binding("[" + key + "].Key")
                    });
                }
            }
        }

        public void OnKeyAny(object sender, KeyEventArgs e)
        {
            // Up and Down move or extend the selection.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // Cleared so that SetFocusToList does not reopen the context menu after an arrow
                // key.
                _contextMenuOpened = false;
                //Up is true
                UpdateUpDownHandler?.Invoke(sender, e.Key == Key.Up);

                // Runs after the event is raised, so handlers see the selection before it moves.
                KeyDownCheck(e);

                SetFocusToList();
            }
            // Next and Prior are Page Down and Page Up. These keys and Delete only refocus the
            // grid and scroll to the selection.
            if ((e.Key == Key.Next || e.Key == Key.Prior) || e.Key == Key.Delete)
            {
                _contextMenuOpened = false;
                SetFocusToList();
            }
        }


        public void SetFocusToList()
        {
            // Exceptions from scrolling or focusing are written to the console and swallowed.
            try
            {
                if (listGrid.SelectedItem != null)
                    listGrid.ScrollIntoView(listGrid.SelectedItem);

                // Sets both logical focus and keyboard focus so that later key presses reach the
                // grid.
                listGrid.Focus();
                Keyboard.Focus(listGrid);
                
                // Reopens the menu only if it was open, no left click came in between, and the
                // mouse is over the grid.
                if (_contextMenuOpened && !_leftMouseClick)
                {
                    if (listGrid.IsMouseOver)
                        contextMenu.IsOpen = true;
                }
                _leftMouseClick = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        void KeyDownCheck(KeyEventArgs e)
        {
            // With Shift held the range grows or shrinks by one row; without it the state resets
            // and the selection moves by one.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                
                // Up does nothing on the first row.
                if (e.Key == Key.Up && listGrid.SelectedIndex > 0)
                {
                    // Up after Down flips _reverse: if it was set, it is cleared; if not, it
                    // becomes true, so the step shrinks the range instead of growing it.
                    if (_lastDirection == Direction.Down && _reverse)
                    {
                        _reverse = false;
                    }
                    else if (!_reverse)
                    {
                        _reverse = (_lastDirection == Direction.Down);
                    }

                    // First step from SelectedIndex 5: start 5, stop 6, so rows 4 and 5 get
                    // selected.
                    if (_lastDirection == Direction.None)
                    {
                        _startIndex = listGrid.SelectedIndex;
                        _stopIndex = listGrid.SelectedIndex + 1;
                    }
                    else if (_reverse && (_stopIndex > _startIndex))
                    {
                        _stopIndex--;
                    }
                    else
                    {
                        // Growing upward moves the top bound up, clamped at 0.
                        _startIndex = _startIndex > 0 ? _startIndex - 1 : 0;
                        _reverse = false;
                    }
                    
                    var tmp = new System.Collections.Generic.List<int>();

                    // Rows from _startIndex - 1 (clamped to 0) to _stopIndex - 1; with start 4 and
                    // stop 6 that is rows 3, 4 and 5.
                    for (int t = (_startIndex > 0) ? _startIndex - 1 : 0; t < _stopIndex; t++)
                    {
                        tmp.Add(t);
                    }

                    // Up passes !_reverse, which sets the order rows are added in and so which
                    // row's time cell ends with focus.
                    SelectRowByIndexes(listGrid, !_reverse, tmp.ToArray());
                    _lastDirection = Direction.Up;
                }
                // Down does nothing on the last row.
                if (e.Key == Key.Down && listGrid.SelectedIndex < listGrid.Items.Count - 1)
                {
                    if (_lastDirection == Direction.Up && _reverse)
                    {
                        _reverse = false;
                    }
                    else if (!_reverse)
                    {
                        _reverse = (_lastDirection == Direction.Up);
                    }

                    if (_lastDirection == Direction.None)
                    {
                        // First step from SelectedIndex 3: start 4, stop 5, so rows 3 and 4 get
                        // selected.
                        _startIndex = listGrid.SelectedIndex + 1;
                        _stopIndex = _startIndex + 1;
                    }
                    else if (_reverse && (_startIndex < _stopIndex))
                    {
                        // While shrinking, the top bound moves down, but never past the stop.
                        _startIndex++;
                    }
                    else
                    {
                        // Growing downward is clamped at Items.Count, so the last index selected
                        // is Count - 1.
                        _stopIndex = (_stopIndex < listGrid.Items.Count) ? _stopIndex + 1 : listGrid.Items.Count;
                        _reverse = false;
                    }

                    System.Collections.Generic.List<int> tmp = new System.Collections.Generic.List<int>();
                    for (int t = (_startIndex > 0) ? _startIndex - 1 : 0; t < _stopIndex; t++)
                    {
                        tmp.Add(t);
                    }

                    // Down passes _reverse itself, so a growing range (false) adds its rows from
                    // bottom to top.
                    SelectRowByIndexes(listGrid, _reverse, tmp.ToArray());
                    _lastDirection = Direction.Down;
                }
            }
            else
            {
                // An unshifted arrow ends any range, and the range restarts at the current row.
                _lastDirection = Direction.None;
                _startIndex = _stopIndex = listGrid.SelectedIndex;
                _reverse = false;
                
                if (e.Key == Key.Up && listGrid.SelectedIndex > 0)
                    listGrid.SelectedIndex -= 1;
                if (e.Key == Key.Down && listGrid.SelectedIndex < listGrid.Items.Count - 1)
                    listGrid.SelectedIndex += 1;
            }
        }

        public static void SelectRowByIndexes(ListViewDataGrid dataGrid, bool up, params int[] rowIndexes)
        {
            // The method changes nothing unless the grid selects full rows in extended mode, and
            // the index list is non-empty and no longer than the item count.
            if (!dataGrid.SelectionUnit.Equals(DataGridSelectionUnit.FullRow)) return;
            if (!dataGrid.SelectionMode.Equals(DataGridSelectionMode.Extended)) return;
            if (rowIndexes.Length.Equals(0) || (rowIndexes.Length > dataGrid.Items.Count)) return;

            // Replaces the whole selection rather than adding to it.
            dataGrid.SelectedItems.Clear();
            // up true adds rows in ascending order, false in descending order; the last row added
            // gets the focused time cell.
            System.Collections.Generic.IEnumerable<int> r = up ? (System.Collections.Generic.IEnumerable<int>) rowIndexes : rowIndexes.Reverse();

            foreach (int rowIndex in r)
            {
                // An index out of range stops the loop, keeping the rows already added.
                if (rowIndex < 0 || rowIndex > dataGrid.Items.Count - 1) return;
                var item = dataGrid.Items[rowIndex];
                dataGrid.SelectedItems.Add(item);
                var rowContainer = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
                // A virtualized row has no container until it is scrolled into view, so the lookup
                // is retried after ScrollIntoView.
                if (rowContainer == null)
                {
                    dataGrid.ScrollIntoView(item);
                    rowContainer = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
                }
                if (rowContainer != null)
                {
                    // Focus goes to the time cell of each row in turn, so the last row processed
                    // keeps it.
                    var cell = GetCell(dataGrid, rowContainer, MyDateTimeColumn);
                    if (cell != null)
                        cell.Focus();
                }
            }
        }

        public static DataGridCell GetCell(ListViewDataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                System.Windows.Controls.Primitives.DataGridCellsPresenter presenter = FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);
                // The row's template may not be applied yet; ApplyTemplate builds its visual tree,
                // and the presenter is looked up again.
                if (presenter == null)
                {
                    rowContainer.ApplyTemplate();
                    presenter = FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    var cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    // A virtualized column's cell exists only once scrolled into view, so the
                    // lookup is retried after scrolling to it.
                    if (cell == null)
                    {
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }
            // Null when there is no row container or no cells presenter.
            return null;
        }

        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first search: each child is tested before its own subtree, so the first match
            // in child order is returned, or null.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is T) {
                    return (T)child;
                }
                T childItem = FindVisualChild<T>(child);
                if (childItem != null) return childItem;

            }
            return null;
        }

        private bool CanCopySelectedCell()
        {
            return listGrid.Items.Count > 0 && listGrid.LastRightClickedCell != null;
        }

        public void SelectAllMeasurements()
        {
            listGrid.SelectAllCells();
        }

        public void CopySelectedCell()
        {
            // The clipboard is cleared before the check, so with no right-clicked cell it is left
            // empty.
            Clipboard.Clear();
            if (listGrid?.LastRightClickedCell?.Column?.DisplayIndex == null) return;

            // The time column copies the formatted time; any other column copies the value found
            // by the key kept in the column's HeaderStringFormat.
            if (listGrid.LastRightClickedCell.Column.DisplayIndex == MyDateTimeColumn)
            {
                Clipboard.SetText(DateTimeToTime(((IMeasurement)listGrid.LastRightClickedRow.Item).DateTime));
            }
            else
                Clipboard.SetText(GetMeasurementValueText((IMeasurement)listGrid.LastRightClickedRow.Item,
                                            listGrid.LastRightClickedCell.Column.HeaderStringFormat));

        }

        void ColumnsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Columns added while the number grid is shown are hidden as well.
            if (toggleButton.SelectedState == ToggleState.Grid)
            {
                ChangeListGridColumnsVisibility(Visibility.Hidden);
            }
            (DataContext as MeasurementsViewModel).MeasurementView = this;
        }

        public void UpdateGridSize()
        {
            // Passes the control's current render size to the number grid.
            numberGrid.SetSize(RenderSize);
        }

        void SelectExecuted(ToggleState toggleState)
        {
            // Grid mode sizes the first layout column to the time column plus scroll bar width and
            // gives the rest to the number grid. List mode gives the list all the width and
            // collapses the second column to zero.
            if (toggleState == ToggleState.Grid)
            {
                gridMeasurementView.ColumnDefinitions[MyDateTimeColumn].Width = new GridLength(listGrid.Columns[MyDateTimeColumn].ActualWidth + WidthOfScrollBar, GridUnitType.Pixel);
                gridMeasurementView.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                numberGrid.Active = true;
                numberGrid.SetSize(RenderSize);
                ChangeListGridColumnsVisibility(Visibility.Hidden);
            }
            else
            {
                gridMeasurementView.ColumnDefinitions[MyDateTimeColumn].Width = new GridLength(1, GridUnitType.Star);
                gridMeasurementView.ColumnDefinitions[1].Width = new GridLength(0);
                numberGrid.Active = false;
                ChangeListGridColumnsVisibility(Visibility.Visible);
            }
        }

        void ChangeListGridColumnsVisibility(Visibility visibility)
        {
            // Starts at 1, so the time column always stays visible.
            for (int i = 1; i < listGrid.Columns.Count; i++)
            {
                listGrid.Columns[i].Visibility = visibility;
            }
        }

        void OnCopyingContentToClipboard(object sender, System.Windows.Controls.DataGridRowClipboardEventArgs e)
        {
            OnCopyingRowContentToClipboard(sender, e);
        }

        static void OnCopyingRowContentToClipboard(object sender, DataGridRowClipboardEventArgs e)
        {
            System.Collections.Generic.IEnumerable<DataGridClipboardCellContent> modifiedClipboard = ReconstructClipboard(sender, e);
            // The row's clipboard content is replaced in place, so the grid copies the rebuilt
            // cells.
            e.ClipboardRowContent.Clear();
            e.ClipboardRowContent.AddRange(modifiedClipboard);
        }

        static System.Collections.Generic.IEnumerable<DataGridClipboardCellContent> ReconstructClipboard(object sender, DataGridRowClipboardEventArgs e)
        {
            // If the sender is not a DataGrid or the item is not an IMeasurement, the row is
            // copied with no cells.
            if (!ValidArguments(sender, e))
            {
                return new System.Collections.Generic.List<DataGridClipboardCellContent>();
            }
            
            var clipboard = e.ClipboardRowContent;
            var dataGrid = sender as DataGrid;
            var measurement = e.Item as IMeasurement;
            return ReconstructClipboardRowContents(clipboard, dataGrid, measurement);
        }

        static bool ValidArguments(object sender, DataGridRowClipboardEventArgs e)
        {
            if (sender == null || e == null) { return false; }
            if (!(sender is System.Windows.Controls.DataGrid)) { return false; }
            if (!(e.Item is IMeasurement)) { return false; }
            return true;
        }

        static System.Collections.Generic.IEnumerable<DataGridClipboardCellContent> ReconstructClipboardRowContents(System.Collections.Generic.IEnumerable<DataGridClipboardCellContent> clipboard, DataGrid dataGrid , IMeasurement measurement)
        {
            var reconstructedRow = new System.Collections.Generic.List<DataGridClipboardCellContent>();
            var clipboardRow = clipboard.ToList();
            // Clipboard cell i is paired with dataGrid.Columns[i]. A row with time and two values
            // becomes six cells: time, "Time", value1, unit1, value2, unit2.
            for (int iterator = 0; iterator < clipboardRow.Count; iterator++)
            {
                if (iterator == MyDateTimeColumn)
                {
                    reconstructedRow.Add(new DataGridClipboardCellContent(measurement, dataGrid.Columns[iterator], DateTimeToTime(measurement.DateTime)));
                    reconstructedRow.Add(new DataGridClipboardCellContent(measurement, dataGrid.Columns[iterator], "Time"));
                }
                else
                {
                    var dataGridColumn = dataGrid.Columns[iterator];
                    var reconstructedClipboardCell = ReconstructClipboardCells(dataGridColumn, measurement, clipboardRow[iterator].Content);
                    reconstructedRow.AddRange(reconstructedClipboardCell);
                }
            }
            return reconstructedRow;
        }

        static string DateTimeToTime(DateTime dateTime)
        {
            // The format comes from DateTimeToTimeConverter, called with no target type, parameter
            // or culture.
            var converter = new DateTimeToTimeConverter();
            return converter.Convert(dateTime, null, null, null).ToString();
        }

        
        static System.Collections.Generic.IEnumerable<DataGridClipboardCellContent> ReconstructClipboardCells(DataGridColumn dataGridColumn, IMeasurement measurement, object key)
        {
            // A missing measurement or empty key yields one empty cell, not the usual value and
            // unit pair.
            if (measurement == null || key == null || string.IsNullOrEmpty(key.ToString()))
            {
                return new System.Collections.Generic.List<DataGridClipboardCellContent> { new DataGridClipboardCellContent(measurement, dataGridColumn, string.Empty) };
            }
            return CreateClipboardCellsFor(dataGridColumn, measurement, key.ToString());
        }

        static System.Collections.Generic.IEnumerable<DataGridClipboardCellContent> CreateClipboardCellsFor(DataGridColumn dataGridColumn, IMeasurement measurement, string key)
        {
            // Each value key yields two clipboard cells in the same column: the value text and
            // then its unit.
            string valueText = GetMeasurementValueText(measurement, key);
            string unitText = GetMeasurementUnit(measurement, key);
            var valueCell = new DataGridClipboardCellContent(measurement, dataGridColumn, valueText);
            var unitCell = new DataGridClipboardCellContent(measurement, dataGridColumn, unitText);
            return new System.Collections.Generic.List<DataGridClipboardCellContent> { valueCell, unitCell };
        }

        static string GetMeasurementValueText(IMeasurement measurement, string key)
        {
            
            var measurementValue = GetMeasurementValue(measurement, key);
            // Returns an empty string when the measurement has no value with that key.
            return (measurementValue == null) ? "" : measurementValue.Value.ToString();
        }

        static string GetMeasurementUnit(IMeasurement measurement, string key)
        {
            var measurementValue = GetMeasurementValue(measurement, key);
            return (measurementValue == null) ? "" : measurementValue.Unit;
        }

        static MeasurementValue GetMeasurementValue(IMeasurement measurement, string key)
        {
            // Returns the first scaled value whose key equals the given one by string equality, or
            // null when none matches.
            foreach (MeasurementValue measurementValue in measurement.ScaledValues)
            {
                if (!measurementValue.Key.Equals(key)) continue;
                return measurementValue;
            }
            return null;
        }

        void OnMeasurementContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Focuses the grid when the menu opens so that copy and select-all act on it.
            if (listGrid.IsFocused)
            {
                return;
            }
            listGrid.Focus();
        }
        
        /// <summary>
        /// Hands out the inner grid through an out parameter.
        /// </summary>
        public void GetListGrid(out ListViewDataGrid theListViewDataGrid)
        {
            theListViewDataGrid = listGrid;
        }

        void OnMeasurementContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // Read later by SetFocusToList to reopen the menu after focus moves.
            _contextMenuOpened = true;
        }

        void OnMeasurementPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left click ends any Shift+arrow range. The indices store the selection from before
            // the click, but because _lastDirection is None the next Shift+arrow reads
            // SelectedIndex again.
            _leftMouseClick = true;
            _contextMenuOpened = false;
            _lastDirection = Direction.None;
            _startIndex = _stopIndex = listGrid.SelectedIndex;
            _reverse = false;
        }
    }
}
