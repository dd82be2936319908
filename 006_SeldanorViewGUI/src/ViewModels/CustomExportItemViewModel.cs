using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.GUI.Utilities;

namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// One column of the custom Excel export format dialog, in one of the two lists of available
    /// columns or in the list of columns to export. Its label can be changed; sorting is by label.
    /// </summary>
    public class CustomExportItemViewModel : ViewModelBase, IComparable, ICloneable
    {
        private readonly ObservableCollection<CustomExportItemViewModel> columnsToExport;
        private string label;
        private Visibility visibility = Visibility.Visible;
        private Visibility unitVisibility = Visibility.Collapsed;

        /// <summary>
        /// Raised by the item's [+] button (in the available lists) or [x] button (in the list of
        /// columns to export).
        /// </summary>
        public event EventHandler PlusOrXButtonClick;

        public CustomExportItemViewModel(CustomExportItem customExportItem, ObservableCollection<CustomExportItemViewModel> columnsToExport)
        {
            this.columnsToExport = columnsToExport;
            Key = customExportItem.Key;
            label = customExportItem.Label;
            IsStatic = CustomExportItemHelpers.IsStatic(customExportItem);
            PlusOrXButtonCommand = new RelayCommand(param => PlusOrXButtonClick?.Invoke(this, EventArgs.Empty));
            this.columnsToExport.CollectionChanged += ColumnsToExportCollectionChanged;
        }

        public string Key { get; }

        public string Label
        {
            get => label;
            set
            {
                label = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// Static columns (date, sensor, comments, ...) exist for every measurement and can be
        /// exported more than once.
        /// </summary>
        public bool IsStatic { get; }

        /// <summary>
        /// True for the items of the list of columns to export, which show [x] instead of [+].
        /// </summary>
        public bool IsColumnToExport => columnsToExport.Contains(this);

        public Visibility Visibility
        {
            get => visibility;
            set
            {
                visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        public Visibility UnitVisibility
        {
            get => unitVisibility;
            set
            {
                unitVisibility = value;
                OnPropertyChanged("UnitVisibility");
            }
        }

        public ICommand PlusOrXButtonCommand { get; }

        private void ColumnsToExportCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsColumnToExport");
        }

        /// <summary>
        /// Ordinal comparison of the labels, as CustomExportItem.SortCompareTo does.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(Label, ((CustomExportItemViewModel)obj).Label);
        }

        /// <summary>
        /// A new item with the same key and the current label, for the same list of columns to
        /// export. It keeps the [+]/[x] handlers, so the dialog hears the [x] of the clones it puts
        /// in the list of columns to export.
        /// </summary>
        public object Clone()
        {
            var clone = new CustomExportItemViewModel(new CustomExportItem(Key, Label), columnsToExport);
            clone.PlusOrXButtonClick = PlusOrXButtonClick;
            return clone;
        }
    }
}
