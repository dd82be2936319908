using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Properties;
using Seldanor.View.GUI.Utilities;

namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// View model used by the custom excel export format dialog, allowing the user to choose columns to include and customize their labels.
    /// This class keeps track of StaticAvailable (aways there) as well as dynamic columns in a surveys (located on probes and as part of survey's doses).
    /// It also keeps ordered list of columns, that is to be exported (ColumnsToExport).
    /// After the user makes his choice of columns and clicks OK, ColumnsToExport is converted into 
    /// two semicolon-separated strings - one consisting of keys of items in ColumnsToExport, and the other consisting of the user defined labels
    ///  of items in ColumnsToExport. The resulting strings are stored in settings to be used later when the user exports custom format Excel file.
    ///  The class has the ability to store all columns, their labels, and the unit setting to a custom format file for reuse and sharing.
    /// </summary>
    public class CustomExportFormatViewModel : INotifyPropertyChanged, IDropTarget, IDragSource, IDisposable
    {
        private const string customFormatFileExtension = "rsvcf";
        private const string selvoDorViewCustomExcelExportFormatFileTypeName = "SelvoDor View Custom Excel Export Format";
        private bool? myDialogResult;
        private ICommand myOkButtonCommand;
        private ICommand myEscButtonCommand;
        private ICommand myImportButtonCommand;
        private ICommand myExportButtonCommand;
        private bool myUnitsInColumns;
        private bool myNoUnits;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor. Builds the static and dynamic lists of available columns.
        /// </summary>
        public CustomExportFormatViewModel(ObservableCollection<CustomExportItem> dynamicAvailable)
        {
            // Created and hooked before the available lists, because every item view model is
            // given this collection.
            ColumnsToExport = new ObservableCollection<CustomExportItemViewModel>();
            ColumnsToExport.CollectionChanged += ColumnsToExportCollectionChanged;
            StaticAvailable = new ObservableCollection<CustomExportItemViewModel>(CustomExportItemHelpers
                .CreateCustomExportStaticItems().Select(it => new CustomExportItemViewModel(it, ColumnsToExport)));
            StaticAvailable.Sort();
            DynamicAvailable = new ObservableCollection<CustomExportItemViewModel>(dynamicAvailable
                .Select(it => new CustomExportItemViewModel(it, ColumnsToExport)));
            DynamicAvailable.Sort();
            foreach (var item in StaticAvailable)
            {
                item.PlusOrXButtonClick += CustomExportItemViewModelPlusOrXButtonClick;
            }
            foreach (var item in DynamicAvailable)
            {
                item.PlusOrXButtonClick += CustomExportItemViewModelPlusOrXButtonClick;
            }
        }
        /// <summary>
        /// When collection has changed, resets visibility of all new items, according to UnitsInColumns/NoUnits properties.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnsToExportCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for Remove, Reset (Clear) and similar changes, so only added items
            // are updated.
            if (e.NewItems != null)
            {
                SetUnitVisibility(e.NewItems);
            }
        }

        /// <summary>
        /// After the [+] or [x] buttons has been clicked in item in list of columns to export or in either
        /// of the two list of available columns, appropriate action is taken - either move item to corresponding list,
        /// or add a copy of it to the columns to export list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomExportItemViewModelPlusOrXButtonClick(object sender, EventArgs e)
        {
            CustomExportItemViewModel model = sender as CustomExportItemViewModel;
            if (model == null)
            {
                return;
            }

            // Dynamic columns are checked first. A dynamic column is exported at most once: its
            // clone is added and the source is hidden. Static columns can be added any number of
            // times, as a new clone each time.
            if (DynamicAvailable.Contains(model))
            {
                ColumnsToExport.Add((CustomExportItemViewModel) model.Clone());
                DynamicAvailable[DynamicAvailable.IndexOf(model)].Visibility = Visibility.Hidden;
                return;
            }

            if (StaticAvailable.Contains(model))
            {
                ColumnsToExport.Add((CustomExportItemViewModel)model.Clone());
                return;
            }

            if (ColumnsToExport.Contains(model))
            {
                ColumnsToExport.Remove(model);
                if (!model.IsStatic)
                {
                    // First throws InvalidOperationException when DynamicAvailable holds no item
                    // with this key. Removing a column restores its hidden source by key, not by
                    // reference.
                    DynamicAvailable.First(it => it.Key == model.Key).Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Container of static available columns
        /// </summary>
        public ObservableCollection<CustomExportItemViewModel> StaticAvailable { get; }

        /// <summary>
        /// Container of dynamic available columns
        /// </summary>
        public ObservableCollection<CustomExportItemViewModel> DynamicAvailable { get; }

        /// <summary>
        /// Container of columns to export
        /// </summary>
        public ObservableCollection<CustomExportItemViewModel> ColumnsToExport { get; }

        /// <summary>
        /// Stores, whether the user has canceled or entered the settings.
        /// </summary>
        public bool? DialogResult
        {
            get { return this.myDialogResult; }

            private set
            {
                if (this.myDialogResult != value)
                {
                    this.myDialogResult = value; 
                    this.OnPropertyChanged(nameof(DialogResult));
                }
            }
        }

        /// <summary>
        /// Unit of values setting binding. Changing it affects unit visibility for all custom export items viewmodels.
        /// </summary>
        public bool UnitsInColumns
        {
            get => this.myUnitsInColumns;

            set
            {
                if (this.myUnitsInColumns != value)
                {
                    this.myUnitsInColumns = value;
                    SetUnitVisibility(ColumnsToExport);
                    this.OnPropertyChanged(nameof(UnitsInColumns));
                }
            }
        }

        /// <summary>
        /// Unit of values setting binding. Changing it affects unit visibility for all custom export items viewmodels.
        /// </summary>
        public bool NoUnits
        {
            get => this.myNoUnits;

            set
            {
                if (this.myNoUnits != value)
                {
                    this.myNoUnits = value;
                    SetUnitVisibility(ColumnsToExport);
                    this.OnPropertyChanged(nameof(NoUnits));
                }
            }
        }

        /// <summary>
        /// On Ok button click, creates string of columns keys, and string of columns labels (in order as they are in ColumnsToExport list).
        /// They are stored in settings.
        /// </summary>
        public ICommand OkButton =>
            this.myOkButtonCommand ?? (this.myOkButtonCommand = new RelayCommand(this.ExecuteOkButton, CanExecuteOkButton));

        private static bool CanExecuteOkButton(object obj)
        {
            return true;
        }

        private void ExecuteOkButton(object obj)
        {
            // Settings are saved before DialogResult is set, so they are stored by the time the
            // dialog closes.
            string columnsToExportString = GetColumnsToExportStrings(out string columnsToExportLabelsString);

            Settings.Default.ColumnsToExport = columnsToExportString;
            Settings.Default.ColumnsToExportLabels = columnsToExportLabelsString;
            // The enum is stored as its int value.
            Settings.Default.UnitsExcelExport = (int)UnitsExcelExport;
            Settings.Default.Save();
            this.DialogResult = true;
        }

        /// <summary>
        /// Keys and labels are joined in list order with ';' and no trailing separator. Example:
        /// keys A,B with labels X,Y give "A;B" and "X;Y". An empty list gives two empty strings.
        /// </summary>
        private string GetColumnsToExportStrings(out string columnsToExportLabelsString)
        {
            StringBuilder sb = new StringBuilder().Clear();
            StringBuilder sbLabels = new StringBuilder().Clear();
            if (ColumnsToExport.Count > 0)
            {
                for (int i = 0; i < ColumnsToExport.Count; i++)
                {
                    sb.Append(ColumnsToExport.ElementAt(i).Key);
                    sbLabels.Append(ColumnsToExport.ElementAt(i).Label);
                    if (i < ColumnsToExport.Count - 1)
                    {
                        sb.Append(";");
                        sbLabels.Append(";");
                    }
                }
            }

            columnsToExportLabelsString = sbLabels.ToString();
            return sb.ToString();
        }

        /// <summary>
        /// On Esc button click, sets DialogResult to false.
        /// </summary>
        public ICommand EscButton => this.myEscButtonCommand ?? (this.myEscButtonCommand = new RelayCommand(this.ExecuteEscButton, CanExecuteEscButton));

        private static bool CanExecuteEscButton(object obj)
        {
            return true;
        }

        private void ExecuteEscButton(object obj)
        {
            this.DialogResult = false;
        }
        /// <summary>
        /// On Import button click, run ReadCustomFormat.
        /// </summary>
        public ICommand ImportButton => this.myImportButtonCommand ??
                                 (this.myImportButtonCommand = new RelayCommand(this.ExecuteImportButton));

        private void ExecuteImportButton(object obj)
        {
            ReadCustomFormat();
        }
        /// <summary>
        /// On Export button click, run SaveCustomFormat.
        /// </summary>
        public ICommand ExportButton => this.myExportButtonCommand ??
                                 (this.myExportButtonCommand = new RelayCommand(this.ExecuteExportButton, this.CanExecuteExportButton));

        private bool CanExecuteExportButton(object obj)
        {
            return ColumnsToExport?.Count > 0;
        }

        private void ExecuteExportButton(object obj)
        {
            SaveCustomFormat();
        }

        /// <summary>
        /// SaveCustomFormat saves custom format file. It writes in the file current custom format as it is represented on the dialog.
        /// Format of the file is as follows:
        ///      - key=columnKeys - columns, sorted in the order they are in columns to export menu (one row); 
        ///      - key=columnLabels - labels of columns, sorted in the order they are in columns to export menu (one row);
        ///      - key=includeUnits - true/false - currently selected unit show mode. 
        /// </summary>
        /// <returns>Returns true on success, false on fail.</returns>
        private bool SaveCustomFormat()
        {
            string columnKeys = GetColumnsToExportStrings(out string columnLabels);
            string ext = $".{customFormatFileExtension}";

            var dialog = new SaveFileDialog
            {
                Filter = $"{selvoDorViewCustomExcelExportFormatFileTypeName}|*{ext}",
                DefaultExt = ext,
                AddExtension = true,
                RestoreDirectory = true
            };

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                string fileName = dialog.FileName;
                // The comparison is case-sensitive, so a name ending in ".RSVCF" gets ".rsvcf"
                // appended.
                if (!fileName.EndsWith(ext))
                    fileName += ext;
                // Example content for two columns with units in columns:
                // "columnKeys=A;B\ncolumnLabels=X;Y\nincludeUnits=True". bool prints as "True",
                // which is why the reader lower-cases it. NoRelevant is written as False.
                string content = $"columnKeys={columnKeys}\ncolumnLabels={columnLabels}\nincludeUnits={UnitsExcelExport == UnitsExcelExport.InColumns}";
                try
                {
                    File.WriteAllText(fileName, content);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return false;
                }
            }

            // A cancelled dialog returns false without writing.
            return result.GetValueOrDefault();

        }

        /// <summary>
        /// ReadCustomFormat reads custom format, written by SaveCustomFormat, and sets it as current dialog state.
        /// </summary>
        /// <returns>Returns true on success, false on fail.</returns>
        private bool ReadCustomFormat()
        {
            string ext = $".{customFormatFileExtension}";
            var dialog = new OpenFileDialog
            {
                Filter = $"{selvoDorViewCustomExcelExportFormatFileTypeName}|*{ext}"
            };

            bool? result = dialog.ShowDialog();
            if (result == false)
                return false;
            List<string> columnKeyList;
            List<string> columnLabelList;
            UnitsExcelExport unitsExcelExport;
            try
            {
                // Splitting on both '\n' and '=' yields a flat array: [0] "columnKeys", [1] keys,
                // [2] "columnLabels", [3] labels, [4] "includeUnits", [5] unit flag. These
                // positions hold only while no key or label contains '=' or a newline. A shorter
                // file throws and is handled by the catch below.
                string[] linesOfFile = File.ReadAllText(dialog.FileName).Split('\n', '=');
                columnKeyList = linesOfFile[1].Split(';').ToList();
                columnLabelList = linesOfFile[3].Split(';').ToList();
                // A missing or non-"true" flag loads as NoUnits.
                unitsExcelExport = linesOfFile.Length > 5 &&
                             linesOfFile[5].ToLower() == "true"
                                 ? UnitsExcelExport.InColumns
                                 : UnitsExcelExport.NoUnits;
                // A key/label count mismatch rejects the file before any dialog state is changed.
                if (columnKeyList.Count != columnLabelList.Count)
                    throw new FileLoadException("File format error");
            }
            catch (Exception e)
            {
                RsVLogger.Log("Error at reading custom format file", e);
                Console.WriteLine(e);
                return false;
            }
            // Hidden dynamic sources of the current columns must be made visible again before
            // Clear, because this loop reads ColumnsToExport.
            foreach (var exportColumn in ColumnsToExport)
            {
                CustomExportItemViewModel dynamicColumn = DynamicAvailable.FirstOrDefault(it => it.Key == exportColumn.Key);
                if (dynamicColumn == null)
                    continue;
                dynamicColumn.Visibility = Visibility.Visible;
            }
            ColumnsToExport.Clear();
            // Starts at -1 and is incremented at the top of the loop, so the skipped entries below
            // still keep i paired with the matching label.
            int i = -1;
            foreach (var exportColumn in columnKeyList)
            {
                i++;
                // Static keys take a clone of the matching StaticAvailable item with the file's
                // label; static keys that are not found are dropped.
                if (CustomExportItemHelpers.IsStatic(exportColumn))
                {
                    var staticColumn = StaticAvailable.FirstOrDefault(it => it.Key == exportColumn);
                    if (staticColumn == null)
                        continue;
                    var staticClone = (CustomExportItemViewModel)staticColumn.Clone();
                    staticClone.Label = columnLabelList[i];
                    ColumnsToExport.Add(staticClone);
                    continue;
                }

                // A known dynamic key is exported with the file's label. An
                // unknown key gets a new available item carrying the file's label, so the column
                // is kept even when the current survey lacks it.
                var dynamicColumn = DynamicAvailable.FirstOrDefault(it => it.Key == exportColumn);
                if (dynamicColumn == null)
                {
                    dynamicColumn =
                        new CustomExportItemViewModel(new CustomExportItem(exportColumn, columnLabelList[i]),
                            ColumnsToExport);
                    // Like the other available items, so its clone's [x] removes the column.
                    dynamicColumn.PlusOrXButtonClick += CustomExportItemViewModelPlusOrXButtonClick;
                    DynamicAvailable.Add(dynamicColumn);
                }
                var dynamicClone = (CustomExportItemViewModel)dynamicColumn.Clone();
                dynamicClone.Label = columnLabelList[i];
                ColumnsToExport.Add(dynamicClone);
                dynamicColumn.Visibility = Visibility.Hidden;
            }
            UnitsExcelExport = unitsExcelExport;
            return true;
        }

        /// <summary>
        /// Static items have no unit and are skipped. When neither flag is set, the loop stops at
        /// the first dynamic item and leaves its visibility as it is. A
        /// non-CustomExportItemViewModel entry throws InvalidCastException.
        /// </summary>
        private void SetUnitVisibility(IList customExportItemViewModels)
        {
            foreach (CustomExportItemViewModel model in customExportItemViewModels)
            {
                if (model.IsStatic)
                    continue;
                if (UnitsInColumns)
                {
                    model.UnitVisibility = Visibility.Visible;
                    continue;
                }

                if (NoUnits)
                {
                    model.UnitVisibility = Visibility.Collapsed;
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Applies visual suggestion to the target, and checks if it allows the drop.
        /// </summary>
        /// <param name="dropInfo">Drop info.</param>
        public void DragOver(IDropInfo dropInfo)
        {
            CustomExportItemViewModel sourceItem = dropInfo.Data as CustomExportItemViewModel;

            if (sourceItem == null)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            if (dropInfo.TargetCollection == ColumnsToExport)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                // Dropping into the export list is always accepted. Static sources copy, because
                // the source stays available. Dynamic sources and reorders move.
                dropInfo.Effects = dropInfo.DragInfo.SourceCollection == StaticAvailable ? DragDropEffects.Copy : DragDropEffects.Move;
                return;
            }

            // Apart from the export list, a drop back onto the drag's own collection is refused.
            if (dropInfo.TargetCollection == dropInfo.DragInfo.SourceCollection)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }


            if (dropInfo.TargetCollection == DynamicAvailable && !sourceItem.IsStatic)
            {
                dropInfo.Effects = DragDropEffects.Move;
                return;
            }

            if (dropInfo.TargetCollection == StaticAvailable && sourceItem.IsStatic)
            {
                dropInfo.Effects = DragDropEffects.Move;
                return;
            }

            dropInfo.Effects = DragDropEffects.None;
        }

        /// <inheritdoc />
        public void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Data = (CustomExportItemViewModel)dragInfo.SourceItem;
            dragInfo.Effects = DragDropEffects.Move;
        }

        /// <inheritdoc />
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.SourceItem == null)
                return false;
            // Hidden dynamic items are already in the export list, so refusing to drag them keeps
            // each dynamic column single.
            return ((CustomExportItemViewModel)dragInfo.SourceItem).Visibility == Visibility.Visible;
        }

        /// <inheritdoc />
        public void Dropped(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// The drag was canceled.
        /// </summary>
        public void DragCancelled()
        {
        }

        /// <summary>
        /// Drop performs the actual add and remove actions after the use has dragged the item to a new collection.
        /// </summary>
        /// <param name="dropInfo">Information about the drop.</param>
        public void Drop(IDropInfo dropInfo)
        {
            CustomExportItemViewModel draggedItem = dropInfo.Data as CustomExportItemViewModel;

            if (draggedItem == null) return;

            // Reorder within the list inserts first, then removes the old slot. When the insert
            // point is before the source, the source has shifted up by one. Example: A,B,C
            // dragging A (index 0) to insert index 2 gives A,B,A,C, then removing index 0 gives
            // B,A,C. Dragging C (index 2) to index 0 gives C,A,B,C, then removing index 3 gives
            // C,A,B.
            if (dropInfo.DragInfo.SourceCollection == ColumnsToExport && dropInfo.TargetCollection == ColumnsToExport)
            {
                ((IList)dropInfo.TargetCollection).Insert(dropInfo.InsertIndex, draggedItem);
                ((IList)dropInfo.TargetCollection).RemoveAt(dropInfo.InsertIndex > dropInfo.DragInfo.SourceIndex ? dropInfo.DragInfo.SourceIndex : dropInfo.DragInfo.SourceIndex + 1);
                return;
            }

            // Items from an available list are cloned, so the source entry stays in its list; a
            // dynamic source is hidden instead.
            if (dropInfo.TargetCollection == ColumnsToExport)
            {
                ((IList)dropInfo.TargetCollection).Insert(dropInfo.InsertIndex, (CustomExportItemViewModel)draggedItem.Clone());
                if (!draggedItem.IsStatic)
                {
                    draggedItem.Visibility = Visibility.Hidden;
                }

                // Forces CanExecute to be re-evaluated, so the Export button reflects the new
                // count.
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            // Dropping an exported column on the dynamic list unhides its source by key. If no key
            // matches, nothing is removed.
            if (dropInfo.TargetCollection == DynamicAvailable)
            {
                foreach (CustomExportItemViewModel customExportItemViewModel in dropInfo.TargetCollection)
                {
                    if (customExportItemViewModel.Key != draggedItem.Key)
                        continue;
                    customExportItemViewModel.Visibility = Visibility.Visible;
                    ColumnsToExport.Remove(draggedItem);
                    return;
                }
            }

            // Static sources are never hidden, so returning one only removes it from the export
            // list.
            if (dropInfo.TargetCollection == StaticAvailable)
            {
                ColumnsToExport.Remove(draggedItem);
            }
        }

        /// <summary>
        /// When getting, builds enum from settings for unit of values visibility (setting has 2, 1 and 0 if unit in columns, no units and non-relevant respectively).
        /// When setting - sets UnitsInColumns or NoUnits accordingly. Setting it to NoRelevant has no effect.
        /// </summary>
        public UnitsExcelExport UnitsExcelExport
        {
            get
            {
                // UnitsInColumns is checked first, so it wins when both flags are true.
                if (UnitsInColumns)
                    return UnitsExcelExport.InColumns;
                if (NoUnits)
                    return UnitsExcelExport.NoUnits;
                return UnitsExcelExport.NoRelevant;
            }

            set
            {
                // Only sets the matching flag to true; the other flag is left as it is.
                switch (value)
                {
                    case UnitsExcelExport.InColumns:
                        UnitsInColumns = true;
                        return;
                    case UnitsExcelExport.NoUnits:
                        NoUnits = true;
                        return;
                    default:
                        return;
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Implementation of IDisposable interface. Removes listeners from event args.
        /// </summary>
        public void Dispose()
        {
            // Only items currently in the available lists are unhooked.
            foreach (var item in StaticAvailable)
            {
                item.PlusOrXButtonClick -= CustomExportItemViewModelPlusOrXButtonClick;
            }
            foreach (var item in DynamicAvailable)
            {
                item.PlusOrXButtonClick -= CustomExportItemViewModelPlusOrXButtonClick;
            }
            ColumnsToExport.CollectionChanged -= ColumnsToExportCollectionChanged;
        }
    }
}
