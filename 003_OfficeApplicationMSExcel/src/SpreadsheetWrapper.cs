namespace OfficeApplication.MSExcel
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;

  using Microsoft.Office.Interop.Excel;

  /// <summary>
  /// Connects to Excel, wraps its instance and passes on the workbook and worksheet events of every
  /// wrapped workbook. Also holds the export settings and the start cell of an export.
  /// </summary>
  public sealed class SpreadsheetWrapper : IDisposable
  {
    private const string ExcelProgId = "Excel.Application";

    private const string DateTimeFormat = "yyyy-mm-dd hh:mm:ss.000";

    private readonly List<ApplicationWrapper> applicationWrappers = new List<ApplicationWrapper>();

    public SpreadsheetWrapper()
    {
      this.ExportStartCell = new ExcelCell(1, 1);
    }

    public event EventHandler ConnectionChange;

    public event EventHandler<EventArgsWorkbook> WorkbookOpen;

    public event EventHandler<EventArgsWorkbook> WorkbookActivate;

    public event EventHandler<EventArgsWorkbookClose> WorkbookClose;

    public event EventHandler<EventArgsWorkbookRename> WorkbookRename;

    public event EventHandler<string> WorkbookProtectedViewOpen;

    public event EventHandler<EventArgsWorksheet> WorksheetInsert;

    public event EventHandler<EventArgsWorksheet> WorksheetDelete;

    public event EventHandler<EventArgsWorksheet> WorksheetRename;

    public bool AutoExport { get; set; }

    public bool AutoExportLive { get; set; }

    public bool InstrumentX2Connected { get; set; }

    public bool IncludeWaveform { get; set; }

    public bool OnlyData { get; set; }

    public bool Connected { get; private set; }

    public ExcelCell ExportStartCell { get; set; }

    public IEnumerable<ApplicationWrapper> ApplicationWrappers
    {
      get { return this.applicationWrappers.AsReadOnly(); }
    }

    public void SetConnected(bool connected)
    {
      if (this.Connected == connected)
      {
        return;
      }

      this.Connected = connected;
      this.ConnectionChange?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The Excel registered as running, else the first wrapped instance that still has a window;
    /// null when there is neither.
    /// </summary>
    public Application GetRunningApplicationInstance()
    {
      try
      {
        return (Application)Marshal.GetActiveObject(ExcelProgId);
      }
      catch (Exception)
      {
        // Nothing registered, or no COM on this platform.
        return this.applicationWrappers.FirstOrDefault(wrapper => wrapper.Hwnd != -1)?.Application;
      }
    }

    /// <summary>
    /// Wraps the running Excel, starting one when none runs, and marks the connection. Where no
    /// Excel can be started, the connection stays as it is.
    /// </summary>
    public void Refresh()
    {
      Application application;
      try
      {
        application = this.GetRunningApplicationInstance() ?? new Application();
      }
      catch (COMException)
      {
        return;
      }

      if (this.applicationWrappers.All(wrapper => wrapper.Hwnd != application.Hwnd))
      {
        this.AddApplicationWrapper(new ApplicationWrapper(application));
      }

      this.SetConnected(this.applicationWrappers.Count > 0);
    }

    /// <summary>
    /// Writes the header and values of each column (date/time first, when given), then builds the
    /// charts of the value columns over the first time-line column unless only data is wanted.
    /// </summary>
    public void ExportDataAndGraph(
      WorksheetWrapper worksheet,
      ChartBuilderData<DateTime> dateTime,
      IList<ChartBuilderData<float>> timeLine,
      IList<ChartBuilderData<float>> values,
      IChartBuilder chartBuilder,
      string sheetName,
      string title,
      bool onlyData)
    {
      if (dateTime != null)
      {
        WriteColumn(dateTime);
        dateTime.DataColumnRange.NumberFormat = DateTimeFormat;
      }

      foreach (ChartBuilderData<float> column in timeLine.Concat(values))
      {
        WriteColumn(column);
      }

      if (onlyData)
      {
        return;
      }

      chartBuilder.CreateChart(worksheet, timeLine, values, sheetName, title);
    }

    public void LogConsole(string source, string action, string label, string value)
    {
      Console.WriteLine("{0}: {1} {2} {3}", source, action, label, value);
    }

    public void Dispose()
    {
      foreach (ApplicationWrapper applicationWrapper in this.applicationWrappers)
      {
        applicationWrapper.Dispose();
      }

      this.applicationWrappers.Clear();
      this.SetConnected(false);
    }

    private static void WriteColumn<T>(ChartBuilderData<T> column)
    {
      column.HeaderRange.Value2 = column.ColumnHeader;

      var data = new object[column.Values.Length, 1];
      for (int i = 0; i < column.Values.Length; i++)
      {
        data[i, 0] = column.Values[i];
      }

      column.DataColumnRange.Value2 = data;
    }

    private void AddApplicationWrapper(ApplicationWrapper applicationWrapper)
    {
      applicationWrapper.WorkbookOpen += this.OnWorkbookOpen;
      applicationWrapper.WorkbookActivation += (sender, e) => this.WorkbookActivate?.Invoke(sender, e);
      applicationWrapper.WorkbookClose += (sender, e) => this.WorkbookClose?.Invoke(sender, e);
      applicationWrapper.WorkbookRename += (sender, e) => this.WorkbookRename?.Invoke(sender, e);
      applicationWrapper.WorkbookProtectedViewOpen += (sender, e) => this.WorkbookProtectedViewOpen?.Invoke(sender, e);

      foreach (WorkbookWrapper workbookWrapper in applicationWrapper.WorkbookWrappers)
      {
        this.AttachWorkbookListeners(workbookWrapper);
      }

      this.applicationWrappers.Add(applicationWrapper);
    }

    private void OnWorkbookOpen(object sender, EventArgsWorkbook e)
    {
      this.AttachWorkbookListeners(e.WorkbookWrapper);
      this.WorkbookOpen?.Invoke(sender, e);
    }

    private void AttachWorkbookListeners(WorkbookWrapper workbookWrapper)
    {
      workbookWrapper.WorksheetInsert += (sender, e) => this.WorksheetInsert?.Invoke(sender, e);
      workbookWrapper.WorksheetDelete += (sender, e) => this.WorksheetDelete?.Invoke(sender, e);
      workbookWrapper.WorksheetRename += (sender, e) => this.WorksheetRename?.Invoke(sender, e);
    }
  }
}
