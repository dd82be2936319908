/*
 * Keeps two observable lists in step with the live spreadsheet state: the open workbooks from
 * every application instance the wrapper exposes, and the worksheets of the selected workbook. It
 * also holds the current selection in each list. Update compares the workbook list against the
 * current wrappers. It then either picks a new workbook, whose setter rebuilds the worksheet list
 * from scratch, or syncs the worksheets by name against cloned wrappers. A full rebuild tries to
 * restore the previously selected sheet by name and otherwise falls back to the sheet at position
 * 1. Selection fields are sometimes written directly to bypass the setters' side effects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using OfficeApplication.MSExcel;

namespace Seldanor.View.Domain.ExcelConnection
{
    internal partial class SpreadsheetModel
    {
        /// <summary>
        /// Taken only by UpdateWorksheetListItems, so that the clone, sync and name refresh run as
        /// one unit.
        /// </summary>
        private readonly object updateLock;
        private readonly SpreadsheetWrapper mySpreadsheetWrapper;
        /// <summary>
        /// Names that GetWorksheetListItemsToInsert treats as already listed. It starts as an empty
        /// list. After UpdateListOfWorksheetsNames it becomes a deferred query over
        /// worksheetListItemsBase.
        /// </summary>
        private IEnumerable<string> worksheetNames;
        private readonly ObservableCollection<WorkbookListItem> workbookListItemsBase;
        private readonly ObservableCollection<WorksheetListItem> worksheetListItemsBase;
        /// <summary>
        /// Exposed as WorksheetListItems and also searched by GetWorksheetListItem, so it sees the
        /// same contents as the mutable base collection.
        /// </summary>
        private readonly ReadOnlyObservableCollection<WorksheetListItem> worksheetListItemsBaseRo;

        private WorkbookListItem selectedWorkbookListItem;
        private WorksheetListItem selectedWorksheetListItem;

        /// <summary>
        /// Read-only view over workbookListItemsBase, so consumers get change notifications but
        /// cannot add or remove items.
        /// </summary>
        public ReadOnlyObservableCollection<WorkbookListItem> WorkbookListItems { get; }
        /// <summary>
        /// The cell the next export starts at.
        /// </summary>
        public ExcelCell SelectedCell { get; set; }
        public ReadOnlyObservableCollection<WorksheetListItem> WorksheetListItems => worksheetListItemsBaseRo;

        internal SpreadsheetModel(SpreadsheetWrapper spreadsheetWrapper)
        {
            updateLock = new object();
            worksheetNames = new List<string>();
            mySpreadsheetWrapper = spreadsheetWrapper;

            workbookListItemsBase = new ObservableCollection<WorkbookListItem>();
            worksheetListItemsBase = new ObservableCollection<WorksheetListItem>();

            WorkbookListItems = new ReadOnlyObservableCollection<WorkbookListItem>(workbookListItemsBase);
            worksheetListItemsBaseRo =
                new ReadOnlyObservableCollection<WorksheetListItem>(worksheetListItemsBase);
        }

        /// <summary>
        /// Assigning an item with the same name and an equal wrapper does nothing. Any other value,
        /// including null, is stored and triggers a full RefreshWorksheetListItems.
        /// </summary>
        public WorkbookListItem SelectedWorkbookListItem
        {
            get => selectedWorkbookListItem;
            set
            {
                if (EqualsWithSelectedWorkbook(value))
                {
                    return;
                }

                selectedWorkbookListItem = value;
                RefreshWorksheetListItems();
            }
        }

        /// <summary>
        /// Unlike the workbook setter, this only stores the value and leaves both lists untouched.
        /// </summary>
        public WorksheetListItem SelectedWorksheetListItem
        {
            get => selectedWorksheetListItem;
            set
            {
                if (EqualsWithSelectedWorksheet(value))
                {
                    return;
                }

                selectedWorksheetListItem = value;
            }
        }

        /// <summary>
        /// The application is taken as the parent of the selected workbook's wrapper, and is null
        /// when no workbook is selected.
        /// </summary>
        public ApplicationWrapper SelectedApplicationWrapper =>
            SelectedWorkbookListItem != null ? ((WorkbookWrapper)SelectedWorkbookListItem.Wrapper).Parent : null;

        public WorkbookWrapper SelectedWorkbookWrapper => (WorkbookWrapper)SelectedWorkbookListItem?.Wrapper;

        public WorksheetWrapper SelectedWorksheetWrapper => (WorksheetWrapper)SelectedWorksheetListItem?.Wrapper;

        /// <summary>
        /// A null item or null name returns false, so assigning null to SelectedWorkbookListItem
        /// always goes through the refresh. The name is compared first, and only a matching name
        /// leads to the wrapper Equals check.
        /// </summary>
        private bool EqualsWithSelectedWorkbook(WorkbookListItem workbook)
        {
            if (workbook?.Name == null)
            {
                return false;
            }

            if (SelectedWorkbookListItem == null)
            {
                return false;
            }

            if (!workbook.Name.Equals(SelectedWorkbookListItem.Name))
            {
                return false;
            }

            return workbook.Wrapper.Equals(SelectedWorkbookListItem.Wrapper);
        }

        private bool EqualsWithSelectedWorksheet(WorksheetListItem worksheet)
        {
            if (worksheet == null || SelectedWorksheetListItem == null)
            {
                return false;
            }

            if (!worksheet.Name.Equals(SelectedWorksheetListItem.Name))
            {
                return false;
            }

            return worksheet.Wrapper.Equals(SelectedWorksheetListItem.Wrapper);
        }

        /// <summary>
        /// The order matters. If AssignSelectedWorkbook changes the selection, the setter has
        /// already rebuilt the worksheet list, so the incremental sync is skipped. For example, if
        /// the selected workbook was closed, it is removed, the first remaining workbook is
        /// assigned, and the method returns.
        /// </summary>
        public void Update()
        {
            UpdateWorkbookListItems();
            if (AssignSelectedWorkbook())
            {
                return;
            }

            // Reached only when the selected workbook is non-null and still listed, which
            // UpdateWorksheetListItems relies on when it casts its wrapper.
            UpdateWorksheetListItems();
        }

        /// <summary>
        /// Both difference sets are computed from the same snapshot before the collection is
        /// changed. New items are appended at the end, so existing items keep their order.
        /// </summary>
        private void UpdateWorkbookListItems()
        {
            var wrappers = GetWorkbookWrappers();

            var workbooksToInsert = GetWorkbooksToInsert(wrappers);
            var workbooksToRemove = GetWorkbooksToRemove(wrappers);

            foreach (var workbook in workbooksToInsert)
            {
                workbookListItemsBase.Add(new WorkbookListItem(workbook));
            }

            foreach (var workbook in workbooksToRemove)
            {
                workbookListItemsBase.Remove(workbook);
            }
        }

        /// <summary>
        /// Flattens the workbooks of all application instances into one list and skips workbooks
        /// whose name is null or empty.
        /// </summary>
        private List<WorkbookWrapper> GetWorkbookWrappers()
        {
            var workbookWrappers = new List<WorkbookWrapper>();

            foreach (var application in mySpreadsheetWrapper.ApplicationWrappers)
            {
                foreach (var workbook in application.WorkbookWrappers)
                {
                    if (!string.IsNullOrEmpty(workbook.Name))
                    {
                        workbookWrappers.Add(workbook);
                    }
                }
            }

            return workbookWrappers;
        }

        private IEnumerable<WorkbookWrapper> GetWorkbooksToInsert(
            IEnumerable<WorkbookWrapper> wrappers)
        {
            var workbookWrappersToInsert = new List<WorkbookWrapper>();

            foreach (var workbookWrapper in wrappers)
            {
                if (!ContainsWorkbook(workbookWrapper))
                {
                    workbookWrappersToInsert.Add(workbookWrapper);
                }
            }

            return workbookWrappersToInsert;
        }

        /// <summary>
        /// A linear scan using the wrapper's Equals, so a full update costs list size times wrapper
        /// count comparisons.
        /// </summary>
        private bool ContainsWorkbook(WorkbookWrapper workbookWrapper)
        {
            foreach (var listItem in workbookListItemsBase)
            {
                if (listItem.Wrapper.Equals(workbookWrapper))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// List.Contains also relies on the wrapper's Equals, matching the test used for insertion.
        /// </summary>
        private IEnumerable<WorkbookListItem> GetWorkbooksToRemove(
            ICollection<WorkbookWrapper> wrappers)
        {
            var workbookListItemsToRemove = new List<WorkbookListItem>();

            foreach (var listItem in workbookListItemsBase)
            {
                var wrapper = (WorkbookWrapper)listItem.Wrapper;
                if (!wrappers.Contains(wrapper))
                {
                    workbookListItemsToRemove.Add(listItem);
                }
            }

            return workbookListItemsToRemove;
        }

        /// <summary>
        /// The worksheet wrappers are cloned before syncing, so the sync works on Clone() results
        /// rather than on the workbook's own wrapper objects.
        /// </summary>
        private void UpdateWorksheetListItems()
        {
            lock (updateLock)
            {
                var worksheetWrappers = ((WorkbookWrapper)selectedWorkbookListItem.Wrapper).WorksheetWrappers;
                var copiedWorksheetWrappers = DeepCopy(worksheetWrappers);

                SynchronizeWorksheetsListItemsWith(copiedWorksheetWrappers);
                UpdateListOfWorksheetsNames();
            }
        }

        /// <summary>
        /// Returns a new list holding each element's Clone() result. How deep each copy goes
        /// depends on the element's Clone implementation.
        /// </summary>
        private List<T> DeepCopy<T>(IEnumerable<T> list)
            where T : ICloneable
        {
            return new List<T>(
                list.Select(x => (T)x.Clone()));
        }

        /// <summary>
        /// After adding new items and removing vanished ones, a selected sheet that is no longer
        /// listed falls back to the sheet at position 1. A null selection is left null.
        /// </summary>
        private void SynchronizeWorksheetsListItemsWith(
            List<WorksheetWrapper> worksheetWrappers)
        {
            var worksheetsToInsert = GetWorksheetListItemsToInsert(worksheetWrappers);
            var worksheetsToRemove = GetWorksheetListItemsToRemove(worksheetWrappers);

            InsertWorksheetListItems(worksheetsToInsert);
            RemoveWorksheetListItems(worksheetsToRemove);
            if (selectedWorksheetListItem != null && !worksheetListItemsBase.Contains(selectedWorksheetListItem))
            {
                SelectFirstWorksheet();
            }
        }

        /// <summary>
        /// A wrapper counts as new when its name is not in worksheetNames. A renamed sheet
        /// therefore shows up as an insert of the new name plus a removal of the old one.
        /// </summary>
        private IEnumerable<WorksheetListItem> GetWorksheetListItemsToInsert(
            IEnumerable<WorksheetWrapper> worksheetWrappers)
        {
            var wrappersToInsert = worksheetWrappers.Where(
                worksheetWrapper => !worksheetNames.Contains(worksheetWrapper.Name));

            return CreateWorksheetListItems(wrappersToInsert);
        }

        private IEnumerable<WorksheetListItem> CreateWorksheetListItems(
            IEnumerable<WorksheetWrapper> worksheetWrappers)
        {
            var itemsToReturn = new List<WorksheetListItem>();

            foreach (var worksheetWrapper in worksheetWrappers)
            {
                itemsToReturn.Add(new WorksheetListItem(worksheetWrapper));
            }

            return itemsToReturn;
        }

        /// <summary>
        /// Items are matched by name only. ToList materialises the result so that
        /// RemoveWorksheetListItems does not change worksheetListItemsBase while a query over it is
        /// still being enumerated.
        /// </summary>
        private IEnumerable<WorksheetListItem> GetWorksheetListItemsToRemove(
            IEnumerable<WorksheetWrapper> worksheetWrappers)
        {
            var worksheetWrappersNames = worksheetWrappers.Select(
                worksheetWrapper => worksheetWrapper.Name);

            return worksheetListItemsBase.Where(
                worksheetListItem => !worksheetWrappersNames.Contains(worksheetListItem.Name)).ToList();
        }

        private void InsertWorksheetListItems(IEnumerable<WorksheetListItem> itemsToInsert)
        {
            foreach (var itemToInsert in itemsToInsert)
            {
                worksheetListItemsBase.Add(itemToInsert);
            }
        }

        private void RemoveWorksheetListItems(IEnumerable<WorksheetListItem> itemsToRemove)
        {
            foreach (var itemToRemove in itemsToRemove)
            {
                worksheetListItemsBase.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// Assigns a deferred LINQ query rather than a snapshot. Each later enumeration reflects
        /// whatever worksheetListItemsBase holds at that moment.
        /// </summary>
        private void UpdateListOfWorksheetsNames()
        {
            worksheetNames = worksheetListItemsBase.Select(x => x.Name);
        }

        /// <summary>
        /// Returns false when the current selection is still listed. Otherwise it selects the first
        /// workbook, or null if the list is empty, through the setter, which rebuilds the
        /// worksheets, and returns true so Update skips its own sync.
        /// </summary>
        private bool AssignSelectedWorkbook()
        {
            if (selectedWorkbookListItem != null &&
                workbookListItemsBase.Contains(selectedWorkbookListItem))
            {
                return false;
            }

            SelectedWorkbookListItem = workbookListItemsBase.Count > 0 ? workbookListItemsBase[0] : null;
            return true;
        }

        /// <summary>
        /// Clearing the field directly avoids the setter's worksheet refresh. Update then sees no
        /// selection, re-adds every wrapper as a new list item, and selects the first one.
        /// </summary>
        public void RefreshWorkbookListItems()
        {
            workbookListItemsBase.Clear();
            selectedWorkbookListItem = null;
            Update();
        }

        /// <summary>
        /// The underlying Worksheet is captured before clearing, so the same sheet can be
        /// reselected by name after the rebuild. If it is gone or unreadable, the sheet at position
        /// 1 is chosen instead.
        /// </summary>
        public void RefreshWorksheetListItems()
        {
            var lastWorksheet = ((WorksheetWrapper)SelectedWorksheetListItem?.Wrapper)?.Worksheet;

            worksheetListItemsBase.Clear();
            // When no valid workbook is selected, the worksheet list stays empty and the stored
            // worksheet selection is left unchanged.
            if (!IsValidSelectedWorkbook())
            {
                return;
            }

            var worksheetItems = GetWorksheetsOfSelectedWorkbook();
            InsertNewWorksheetListItems(worksheetItems);

            UpdateListOfWorksheetsNames();
            if (!SetSelectedWorksheet(lastWorksheet))
            {
                SelectFirstWorksheet();
            }
        }

        /// <summary>
        /// A selection counts as valid only while it is non-null and still contained in the current
        /// workbook list.
        /// </summary>
        private bool IsValidSelectedWorkbook()
        {
            if (SelectedWorkbookListItem == null)
            {
                return false;
            }

            if (workbookListItemsBase == null)
            {
                return false;
            }

            if (workbookListItemsBase.Count <= 0)
            {
                return false;
            }

            return workbookListItemsBase.Contains(SelectedWorkbookListItem);
        }

        /// <summary>
        /// Unlike the incremental sync, this wraps the workbook's own worksheet wrappers without
        /// cloning them.
        /// </summary>
        private IEnumerable<WorksheetListItem> GetWorksheetsOfSelectedWorkbook()
        {
            IList<WorksheetListItem> results = new List<WorksheetListItem>();

            if (SelectedWorkbookListItem == null ||
                SelectedWorkbookListItem.Wrapper == null)
            {
                return results;
            }

            foreach (var worksheetWrapper in ((WorkbookWrapper)SelectedWorkbookListItem.Wrapper).WorksheetWrappers)
            {
                results.Add(new WorksheetListItem(worksheetWrapper));
            }

            return results;
        }

        private void InsertNewWorksheetListItems(IEnumerable<WorksheetListItem> worksheetItems)
        {
            foreach (var worksheetItem in worksheetItems)
            {
                worksheetListItemsBase.Add(worksheetItem);
            }
        }

        /// <summary>
        /// The sheet is matched by name against the rebuilt list and the first match is used. The
        /// field is written directly, bypassing the setter.
        /// </summary>
        private bool SetSelectedWorksheet(Worksheet worksheet)
        {
            if (!IsValidWorksheet(worksheet))
            {
                return false;
            }

            var itemsSameWorksheet = GetWorksheetListItem(worksheet);
            if (itemsSameWorksheet.Count <= 0)
            {
                return false;
            }

            selectedWorksheetListItem = itemsSameWorksheet[0];
            return true;
        }

        /// <summary>
        /// Any exception thrown while reading Name makes the worksheet count as invalid, so a sheet
        /// object that can no longer be read is never reselected.
        /// </summary>
        private bool IsValidWorksheet(Worksheet worksheet)
        {
            if (worksheet == null)
            {
                return false;
            }

            try
            {
                var _ = worksheet.Name;
            }
            catch (Exception _)
            {
                return false;
            }

            return true;
        }

        private List<WorksheetListItem> GetWorksheetListItem(Worksheet worksheet)
        {
            return worksheetListItemsBaseRo.Where(item => item.Name.Equals(worksheet.Name)).ToList();
        }

        /// <summary>
        /// Looks for the wrapper whose Excel worksheet Index is 1, meaning the first sheet position
        /// in the workbook. It then selects the list item carrying that sheet's name.
        /// </summary>
        private void SelectFirstWorksheet()
        {
            if (!worksheetListItemsBase.Any())
            {
                selectedWorksheetListItem = null;
                return;
            }

            var nameOfFirstWorksheet = worksheetListItemsBase
                .Select(it => it.Wrapper)
                .Cast<WorksheetWrapper>()
                .First(it => it.Worksheet.Index == 1)
                .Name;

            selectedWorksheetListItem = worksheetListItemsBase.First(it => it.Name == nameOfFirstWorksheet);
        }

        /// <summary>
        /// Setting SelectedWorkbookListItem to null goes through the setter. Because the workbook
        /// list is already empty, that refresh clears the worksheets and returns early, and the
        /// worksheet selection is then cleared directly.
        /// </summary>
        public void Reset()
        {
            workbookListItemsBase.Clear();
            worksheetListItemsBase.Clear();
            SelectedWorkbookListItem = null;
            selectedWorksheetListItem = null;
        }
    }
}
