/*
 * Wraps an Excel interop Workbook and keeps one WorksheetWrapper per worksheet, plus a snapshot of
 * sheet names taken at the last check. Sheet events and GetWorksheetWrapper call
 * DetectWorksheetChanges. It compares the live worksheets with that snapshot to infer renamed,
 * deleted and added sheets, raises the internal events, and then retakes the snapshot. The
 * onWorksheetRenamed flag carries a detected rename from the stale-name pass to the extra-sheet
 * pass. Dispose releases every sheet wrapper before the workbook's own COM object.
 */
namespace OfficeApplication.MSExcel
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Security.Permissions;

  using Microsoft.Office.Interop.Excel;

  public sealed partial class WorkbookWrapper : IDisposable, IListItemWrapper
  {

    /// <summary>
    /// Held for the whole of DetectWorksheetChanges, so checks that arrive at the same time run one
    /// after another.
    /// </summary>
    private readonly object sheetChangeDetectLock = new object();

    private readonly List<WorksheetWrapper> worksheetWrappers = new List<WorksheetWrapper>();

    /// <summary>
    /// Set when a rename is reported and cleared by the next DetectExtraWorksheets. While set, that
    /// pass drops one extra sheet, because a renamed sheet also shows up there under its new name.
    /// </summary>
    private bool onWorksheetRenamed;

    /// <summary>
    /// Names as of the last check. This is the baseline for finding stale and extra sheets, and
    /// UpdateWorksheetsNames rebuilds it from the wrappers.
    /// </summary>
    private List<string> worksheetsNames = new List<string>();

    private readonly int hashCode;

    public WorkbookWrapper(ApplicationWrapper parent, Workbook workbook)
    {
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }

      if (workbook == null)
      {
        throw new ArgumentNullException("workbook");
      }

      this.Parent = parent;
      this.Workbook = workbook;
      // The hash comes only from the parent and is fixed here, so it stays the same after Dispose
      // sets Parent to null.
      this.hashCode = this.Parent.GetHashCode();

      this.SetupWorkbookWrapper();
    }

    public ApplicationWrapper Parent { get; private set; }

    public Workbook Workbook { get; private set; }

    /// <summary>
    /// Null when there is no workbook, or when reading the COM name throws.
    /// </summary>
    public string Name
    {
      get
      {
        if (this.Workbook == null)
        {
          return null;
        }

        string bookName;
        try
        {
          bookName = this.Workbook.Name;
        }
        catch (Exception)
        {
          return null;
        }

        return bookName;
      }
    }

    public ReadOnlyCollection<WorksheetWrapper> WorksheetWrappers
    {
      // Wraps the live list instead of copying it, so later inserts and removals show through this
      // view.
      get { return new ReadOnlyCollection<WorksheetWrapper>(this.worksheetWrappers); }
    }

    public bool Disposed { get; private set; }

    internal event EventHandler<EventArgsWorksheet> WorksheetActivate;

    internal event EventHandler<EventArgsWorksheet> WorksheetDeactivate;

    internal event EventHandler<EventArgsWorksheet> WorksheetInsert;

    internal event EventHandler<EventArgsWorksheet> WorksheetDelete;

    internal event EventHandler<EventArgsWorksheet> WorksheetRename;

    private void SetupWorkbookWrapper()
    {
      // A code access security demand; it throws unless callers hold permission to run unmanaged
      // code.
      var permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
      permission.Demand();

      // The order matters: UpdateWorksheetsNames builds the snapshot from the wrappers, so the
      // wrappers must exist first.
      this.RefreshWorksheetWrappers();
      this.AttachEventHandlers();
      this.UpdateWorksheetsNames();
    }

    private void RefreshWorksheetWrappers()
    {
      if (this.Workbook == null)
      {
        return;
      }

      this.worksheetWrappers.Clear();
      // Walks only the Worksheets collection, so only worksheets get wrappers.
      foreach (Worksheet worksheet in this.Workbook.Worksheets)
      {
        this.worksheetWrappers.Add(new WorksheetWrapper(this, worksheet));
      }
    }

    private void OnWorksheetActivate(object sheet)
    {
      // Builds a fresh wrapper instead of looking one up in the list. A null result means the
      // sheet object isn't a Worksheet, and the event is ignored.
      WorksheetWrapper worksheetWrapper = this.CreateWorksheetWrapper(sheet);

      if (worksheetWrapper == null)
      {
        return;
      }

      this.NotifyWorksheetActivated(worksheetWrapper);

      this.DetectWorksheetChanges();
    }

    private void OnWorksheetDeactivate(object sheet)
    {
      WorksheetWrapper worksheetWrapper = this.CreateWorksheetWrapper(sheet);

      if (worksheetWrapper == null)
      {
        return;
      }

      this.NotifyWorksheetDeactivated(worksheetWrapper);

      this.DetectWorksheetChanges();
    }

    private void OnWorksheetInsert(object sheet)
    {
      WorksheetWrapper worksheetWrapper = this.CreateWorksheetWrapper(sheet);

      if (worksheetWrapper == null)
      {
        return;
      }

      // The wrapper and its name join the list and the snapshot before the check. Otherwise the
      // new sheet would also be found as an extra sheet and reported a second time.
      this.worksheetWrappers.Add(worksheetWrapper);
      this.worksheetsNames.Add(worksheetWrapper.Name);

      this.DetectWorksheetChanges();

      this.NotifyWorksheetInsert(worksheetWrapper);
    }

    private void OnWorksheetChange(object sh, Range target)
    {
      this.DetectWorksheetChanges();
    }

    private void OnWorksheetCopy(object sheet)
    {
      WorksheetWrapper worksheetWrapper = this.CreateWorksheetWrapper(sheet);

      if (worksheetWrapper == null)
      {
        return;
      }

      // Adds only the wrapper. The name enters the snapshot when DetectWorksheetChanges retakes
      // it.
      this.worksheetWrappers.Add(worksheetWrapper);
    }

    public void DetectWorksheetChanges()
    {
      lock (this.sheetChangeDetectLock)
      {
        try
        {
          foreach (WorksheetWrapper worksheetWrapper in this.worksheetWrappers)
          {
            // Makes every wrapper read its name again from Excel, so a renamed sheet reports its
            // new name.
            worksheetWrapper.UseCachedName = false;
          }

          var currentWorksheets = this.Workbook.Worksheets.Cast<Worksheet>().ToList();

          // Stale names are checked before extra sheets because the stale pass sets
          // onWorksheetRenamed and the extra pass consumes it. The snapshot is retaken last so
          // both passes compare against the old one. Any exception is written to the console and
          // swallowed.
          this.DetectStaleWorksheets(currentWorksheets);

          this.DetectExtraWorksheets(currentWorksheets);

          this.UpdateWorksheetsNames();
        }
        catch (Exception e)
        {
          Console.WriteLine(e);
        }
      }
    }

    private void DetectStaleWorksheets(IEnumerable<Worksheet> worksheets)
    {
      List<string> staleWorksheetNames = this.GetStaleWorksheetsNames(worksheets);
      if (!staleWorksheetNames.Any())
      {
        return;
      }

      this.NotifyStaleWorksheets(staleWorksheetNames);
    }

    private void DetectExtraWorksheets(IEnumerable<Worksheet> worksheets)
    {
      List<Worksheet> extraWorksheets = this.GetExtraWorksheets(worksheets);
      if (!extraWorksheets.Any())
      {
        return;
      }

      // Example: the snapshot is [A, B] and B is renamed to C. Stale gives [B] and the count
      // hasn't dropped, so a rename is raised and the flag is set. Extra gives [C], which
      // RemoveAt(0) drops, so no insert is raised.
      if (this.onWorksheetRenamed)
      {
        extraWorksheets.RemoveAt(0);
      }

      this.onWorksheetRenamed = false;

      if (!extraWorksheets.Any())
      {
        return;
      }

      // Any remaining extra sheets, such as ones that appeared without an insert event, get
      // wrappers and one insert event listing all their names.
      foreach (Worksheet extraWorksheet in extraWorksheets)
      {
        this.OnWorksheetCopy(extraWorksheet);
      }

      this.NotifyWorksheetInsert(extraWorksheets);
    }

    private void NotifyWorksheetActivated(WorksheetWrapper worksheetWrapper)
    {
      if (this.WorksheetActivate == null)
      {
        return;
      }

      var eventArgs = new EventArgsWorksheet(this.Name, worksheetWrapper.Name);

      this.WorksheetActivate(this, eventArgs);
    }

    private void NotifyWorksheetDeactivated(WorksheetWrapper worksheetWrapper)
    {
      if (this.WorksheetDeactivate == null)
      {
        return;
      }

      var eventArgs = new EventArgsWorksheet(this.Name, worksheetWrapper.Name);

      this.WorksheetDeactivate(this, eventArgs);
    }

    private void NotifyStaleWorksheets(List<string> worksheetNames)
    {
      int lastCountOfWorksheets = this.worksheetsNames.Count;
      int currentCountOfWorksheets = this.Workbook.Worksheets.Count;

      // Exactly one missing name with no drop in count is treated as a rename, and any drop in
      // count as a deletion. Other cases, such as two missing names while the count stays the
      // same, raise nothing.
      if (currentCountOfWorksheets >= lastCountOfWorksheets && worksheetNames.Count == 1)
      {
        this.NotifyWorksheetRename(worksheetNames[0]);
      }
      else if (currentCountOfWorksheets < lastCountOfWorksheets)
      {
        this.NotifyWorksheetDelete();
      }
    }

    private void NotifyWorksheetRename(string worksheetName)
    {
      // Set before the subscriber check so the extra pass still discounts the renamed sheet when
      // nobody listens. The event carries the old name.
      this.onWorksheetRenamed = true;

      if (this.WorksheetRename == null)
      {
        return;
      }

      var eventArgs = new EventArgsWorksheet(this.Name, worksheetName);

      this.WorksheetRename(this, eventArgs);
    }

    private void NotifyWorksheetDelete()
    {
      // Wrappers whose Name comes back null or empty are treated as deleted sheets; the wrapper's
      // getter returns null when reading the COM name throws.
      this.RemoveWorksheetWrappersOfDeletedWorksheets();

      // The old snapshot is copied before it is retaken so the deleted names can be found as the
      // difference. For example, [A, B, C] becoming [A, C] gives [B].
      List<string> lastWorksheetNames = DeepCopy(this.worksheetsNames);
      this.UpdateWorksheetsNames();

      if (this.WorksheetDelete == null)
      {
        return;
      }

      List<string> worksheetNames = lastWorksheetNames
        .Where(name => !this.worksheetsNames.Contains(name)).ToList();

      var eventArgs = new EventArgsWorksheet(this.Name, worksheetNames);

      this.WorksheetDelete(this, eventArgs);
    }

    /// <summary>
    /// Returns a new list, so the copy is unaffected by later Clear and Add calls on the source.
    /// </summary>
    private static List<T> DeepCopy<T>(IEnumerable<T> list) where T : ICloneable
    {
      return new List<T>(list.Select(x => x.Clone()).Cast<T>());
    }

    private void NotifyWorksheetInsert(WorksheetWrapper worksheetWrapper)
    {
      if (this.WorksheetInsert == null)
      {
        return;
      }

      var eventArgs = new EventArgsWorksheet(this.Name, worksheetWrapper.Name);

      this.WorksheetInsert(this, eventArgs);
    }

    private void NotifyWorksheetInsert(IEnumerable<Worksheet> worksheets)
    {
      if (this.WorksheetInsert == null)
      {
        return;
      }

      var worksheetNames = worksheets.Select(worksheet => worksheet.Name).ToList();
      var eventArgs = new EventArgsWorksheet(this.Name, worksheetNames);

      this.WorksheetInsert(this, eventArgs);
    }

    public WorksheetWrapper GetWorksheetWrapper(string worksheetName)
    {
      // A null or empty name returns null without a check. The search runs after a refresh so it
      // sees renames. It compares names case-sensitively and returns the first match.
      if (string.IsNullOrEmpty(worksheetName))
      {
        return null;
      }

      this.DetectWorksheetChanges();

      foreach (WorksheetWrapper worksheetWrapper in this.WorksheetWrappers)
      {
        if (worksheetWrapper.Name != null && worksheetWrapper.Name.Equals(worksheetName))
        {
          return worksheetWrapper;
        }
      }

      return null;
    }

    private WorksheetWrapper CreateWorksheetWrapper(object sheet)
    {
      if (sheet == null)
      {
        return null;
      }

      Worksheet worksheet;
      try
      {
        // The "as" cast gives null for any sheet object that isn't a Worksheet; if the cast
        // throws, null is returned as well.
        worksheet = sheet as Worksheet;
        if (worksheet == null)
        {
          return null;
        }
      }
      catch (Exception)
      {
        return null;
      }

      return new WorksheetWrapper(this, worksheet);
    }

    private List<string> GetStaleWorksheetsNames(IEnumerable<Worksheet> worksheets)
    {
      // This query is lazy and runs again for each snapshot name, so live names are read from
      // Excel repeatedly. The result is the snapshot names that are no longer present.
      IEnumerable<string> currentWorksheetsNames =
        worksheets.Select(worksheet => worksheet.Name);

      return this.worksheetsNames.Where(name => !currentWorksheetsNames.Contains(name)).ToList();
    }

    private List<Worksheet> GetExtraWorksheets(IEnumerable<Worksheet> worksheets)
    {
      // The live sheets, in workbook order, whose names aren't in the snapshot.
      return worksheets.Where(worksheet => !this.worksheetsNames.Contains(worksheet.Name)).ToList();
    }

    private void RemoveWorksheetWrappersOfDeletedWorksheets()
    {
      // ToList copies the matches first, because DisposeWorksheetWrapper removes items from the
      // list being filtered.
      foreach (WorksheetWrapper worksheetWrapper in 
               this.worksheetWrappers.Where(worksheetWrapper => String.IsNullOrEmpty(worksheetWrapper.Name)).ToList())
      {
        this.DisposeWorksheetWrapper(worksheetWrapper);
      }
    }

    private void UpdateWorksheetsNames()
    {
      this.worksheetsNames.Clear();
      // Reads each name through its wrapper, so a wrapper whose name read fails adds null.
      foreach (WorksheetWrapper worksheetWrapper in this.WorksheetWrappers)
      {
        this.worksheetsNames.Add(worksheetWrapper.Name);
      }
    }

    public override bool Equals(object other)
    {
      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      if (other.GetType() != this.GetType())
      {
        return false;
      }

      return this.Equals((WorkbookWrapper)other);
    }

    /// <summary>
    /// Two wrappers are equal when their parents are equal and their names match. A null Name on
    /// this side always makes them unequal.
    /// </summary>
    private bool Equals(WorkbookWrapper other)
    {
      if (this.Parent == null || other.Parent == null)
      {
        return false;
      }

      bool areParentsEqual = this.Parent.Equals(other.Parent);

      if (this.Name == null)
      {
        return false;
      }

      return areParentsEqual && this.Name.Equals(other.Name);
    }

    public override int GetHashCode()
    {
      return this.hashCode;
    }

    public override string ToString()
    {
      // Builds a string such as "Book1[Sheet1,Sheet2]". Null sheet names are skipped and the
      // trailing comma is trimmed.
      string names = string.Empty;

      foreach (WorksheetWrapper worksheetWrapper in this.WorksheetWrappers)
      {
        if (worksheetWrapper.Name != null)
        {
          names += worksheetWrapper.Name + ",";
        }
      }

      if (!string.IsNullOrEmpty(names))
      {
        names = names.Substring(0, names.Length - 1);
      }

      return string.Format("{0}[{1}]", this.Name, names);
    }

    public void Dispose()
    {
      // A second or later call returns at once.
      if (this.Disposed)
      {
        return;
      }

      var permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
      permission.Demand();

      // Every sheet wrapper is disposed, even after one fails. If any wrapper isn't marked
      // disposed, this throws and the workbook stays undisposed.
      if (!this.DisposeWorksheetWrappers())
      {
        throw new ObjectDisposedException("cannot dispose a worksheet");
      }

      this.DetachEventHandlers();
      this.DetachEventListeners();
      
      // Released only after the sheet wrappers have let go of their sheets. FinalReleaseComObject
      // drops every reference held by this runtime-callable wrapper at once.
      if (Marshal.IsComObject(this.Workbook)) Marshal.FinalReleaseComObject(this.Workbook);
      this.worksheetWrappers.Clear();
      this.worksheetsNames.Clear();

      this.Workbook = null;
      this.Parent = null;
      this.Disposed = true;
    }

    private bool DisposeWorksheetWrappers()
    {
      bool areAllDisposed = true;

      foreach (WorksheetWrapper worksheetWrapper in this.WorksheetWrappers)
      {
        worksheetWrapper.Dispose();
        areAllDisposed = areAllDisposed && worksheetWrapper.Disposed;
      }

      return areAllDisposed;
    }

    private void DisposeWorksheetWrapper(WorksheetWrapper worksheetWrapper)
    {
      if (worksheetWrapper == null)
      {
        return;
      }

      // Taken out of the list before disposal so WorksheetWrappers no longer returns it.
      this.worksheetWrappers.Remove(worksheetWrapper);
      worksheetWrapper.Dispose();
    }

    private void DetachEventListeners()
    {
      // Clears subscribers of the insert, rename and delete events.
      this.WorksheetInsert = null;
      this.WorksheetRename = null;
      this.WorksheetDelete = null;
    }
  }
}
