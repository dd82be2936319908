/*
 * Wraps one Excel Worksheet for a WorkbookWrapper. It caches the sheet name, clears row or area
 * contents and sets row boldness by ExcelCell, and releases the COM object on dispose. The parent
 * resets UseCachedName to force a fresh name read during change detection.
 */
namespace OfficeApplication.MSExcel
{
  using System;
  using System.Runtime.InteropServices;
  using System.Security.Permissions;

  using Microsoft.Office.Interop.Excel;

  public sealed class WorksheetWrapper : IDisposable, ICloneable, IListItemWrapper
  {
    private readonly int hashCode;

    /// <summary>
    /// True once a name has been read successfully. While it is true, Name returns the cached value
    /// without calling Excel.
    /// </summary>
    public bool UseCachedName;

    private string worksheetName;

    public WorksheetWrapper(WorkbookWrapper parent, Worksheet worksheet)
    {
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }

      if (worksheet == null)
      {
        throw new ArgumentNullException("worksheet");
      }

      this.Parent = parent;
      this.Worksheet = worksheet;
      // The hash comes from the parent and is fixed here, so sheets of the same workbook share a
      // hash and it survives Dispose.
      this.hashCode = this.Parent.GetHashCode();
    }

    public WorkbookWrapper Parent { get; private set; }

    public Worksheet Worksheet { get; private set; }

    public string Name
    {
      get
      {
        if (this.Worksheet == null)
        {
          return null;
        }

        if (this.UseCachedName)
        {
          return this.worksheetName;
        }

        try
        {
          this.worksheetName = this.Worksheet.Name;
          this.UseCachedName = true;
        }
        catch (Exception)
        {
          // A failed read returns null and leaves the flag false, so the next call asks Excel
          // again.
          return null;
        }

        return this.worksheetName;
      }
    }

    public bool Disposed { get; private set; }

    public void ClearRowContent(ExcelCell cell)
    {
      Microsoft.Office.Interop.Excel.Range range = this.GetRange(cell);
      if (range == null)
      {
        return;
      }

      range.EntireRow.ClearContents();
    }

    public void ClearAreaContent(ExcelCell startCell, ExcelCell stopCell)
    {
      try
      {
        // The two cells' Name values are used as the corners of the range. Any failure is printed
        // to the console and swallowed.
        this.Worksheet.Range[startCell.Name, stopCell.Name].ClearContents();
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }
    }

    public void SetRowBoldness(ExcelCell cell, bool on)
    {
      Microsoft.Office.Interop.Excel.Range range = this.GetRange(cell);
      if (range == null)
      {
        return;
      }

      range.EntireRow.Font.Bold = on;
    }

    public Microsoft.Office.Interop.Excel.Range GetRange(ExcelCell cell)
    {
      // Rows of zero or less give null, as does any COM failure, and the row methods then do
      // nothing. The column isn't checked here.
      if (cell.Row <= 0)
      {
        return null;
      }

      Microsoft.Office.Interop.Excel.Range range = null;

      try
      {
        range = this.Worksheet.Cells[cell.Row, cell.Column] as Microsoft.Office.Interop.Excel.Range;
      }
      catch (Exception)
      {
      }

      return range;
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

      return this.Equals((WorksheetWrapper)other);
    }

    private bool Equals(WorksheetWrapper other)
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

    public object Clone()
    {
      // Wraps the same parent and COM sheet in a new wrapper whose name cache starts empty.
      return new WorksheetWrapper(this.Parent, this.Worksheet);
    }

    public override string ToString()
    {
      return this.Name;
    }

    public void Dispose()
    {
      if (this.Disposed)
      {
        return;
      }

      var permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
      permission.Demand();

      // Fully releases the COM object and then drops the references, after which Name returns
      // null.
      if (Marshal.IsComObject(this.Worksheet)) Marshal.FinalReleaseComObject(this.Worksheet);

      this.Parent = null;
      this.Worksheet = null;

      this.Disposed = true;
    }
  }
}
