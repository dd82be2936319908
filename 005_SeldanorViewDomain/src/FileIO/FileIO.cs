/*
 * Front end for session file operations that forwards work to a session importer, an X2 session
 * exporter and a CSV exporter, and relays their progress, completion and error events through its
 * own events. The importer is made once in the constructor and stays subscribed. Each export call
 * creates a fresh exporter, subscribes to it, and unsubscribes once the export finishes or fails,
 * so handlers do not pile up across calls. LastException is reset at the start of each operation
 * and set from the exporter's result or from error events. It also offers a file existence check,
 * stream opening and a per-user storage folder path.
 */
using System;
using System.IO;
using System.Reflection;
using SolidBrush = System.Drawing.SolidBrush;
using Color = System.Drawing.Color;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.Domain.FileIO
{
    internal sealed class FileIO : IFileIO, IThreadHandler, ISessionImporter, ISessionExporter
    {
        #region Fields

        private readonly X2SessionImporter _importer;
        private X2SessionExporter _exporter;
        private CsvSessionExporter _csvSessionExporter;

        #endregion

        #region Events

        public event Action<int> ProgressChanged;
        public event Action TaskCompleted;
        public event Action<Exception, string> ErrorOccurred;

        #endregion

        #region Properties
        public bool Busy
        {
            get
            {
                // The exporters stay null until the first export. The null-conditional then gives
                // null, which is not equal to true, so an export that never started counts as not
                // busy.
                return (_importer.Busy || (_exporter?.Busy) == true || (_csvSessionExporter?.Busy) == true);
            }
        }

        #endregion

        #region Constructor


        /// <summary>
        /// The given version goes to the importer only; export calls take their own version
        /// argument.
        /// </summary>
        public FileIO(int fileVersion)
        {
            _importer = new X2SessionImporter(fileVersion);
            _importer.ProgressChanged += OnProgressChanged;
            _importer.TaskCompleted += OnTaskCompleted;
            _importer.ErrorOccurred += OnErrorOccurred;
        }

        #endregion

        #region IFileIO Members

        public void ImportSession(string filename, ISessionController sessionController)
        {
            LastException = null;

            _importer.ImportSession(filename, sessionController);
        }

        public bool ExportSession(string filename, ISessionController sessionController, int fileVersion, bool async = true)
        {
            // A new exporter replaces any earlier one on every call, and its events are relayed
            // through the Export handlers until they unsubscribe it.
            _exporter = new X2SessionExporter(fileVersion);
            _exporter.TaskCompleted += OnExportTaskCompleted;
            _exporter.ProgressChanged += OnExportProgressChanged;
            _exporter.ErrorOccurred += OnExportErrorOccurred;
            LastException = null;

            var result = _exporter.ExportSession(filename, sessionController, fileVersion, async);
            // LastException is copied right after the call, so for a synchronous run it holds the
            // failure. For an asynchronous run, a later failure reaches it through
            // OnExportErrorOccurred if the exporter raises ErrorOccurred.
            LastException = _exporter.LastException;
            // A synchronous export has already finished here, so its handlers are removed at once.
            // An asynchronous one keeps them until ExportTaskCompleted or ExportErrorOccurred
            // removes them.
            if (!async)
            {
                _exporter.TaskCompleted -= OnExportTaskCompleted;
                _exporter.ProgressChanged -= OnExportProgressChanged;
                _exporter.ErrorOccurred -= OnExportErrorOccurred;
            }

            return result;
        }

        public bool ExportCsvSession(string filename, ISessionController sessionController)
        {
            _csvSessionExporter = new CsvSessionExporter();
            _csvSessionExporter.TaskCompleted += OnCsvExportTaskCompleted;
            _csvSessionExporter.ProgressChanged += OnExportProgressChanged;
            _csvSessionExporter.ErrorOccurred += OnCsvExportErrorOccurred;
            LastException = null;

            var result = _csvSessionExporter.ExportCsv(filename, sessionController);
            LastException = _csvSessionExporter.LastException;

            // The CSV export runs on the calling thread, so its outcome is raised here; both
            // handlers unsubscribe the exporter.
            if (result)
            {
                OnCsvExportTaskCompleted();
            }
            else
            {
                // The message is read from the exporter's LastException, so a false result is
                // expected to come with that exception set.
                OnCsvExportErrorOccurred(LastException, LastException.Message);
            }
            return result;
        }
        
        public Exception LastException
        {
            get;
            private set;
        }

        public bool FileExists(string filename)
        {
            return File.Exists(filename);
        }
        #endregion

        public StreamReader GetStream(string filename)
        {
            return new StreamReader(filename);
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// Builds the path ApplicationData\Company\Product from the entry assembly's
        /// AssemblyCompany and AssemblyProduct attributes, appending each part only when exactly
        /// one such attribute exists. Example: company "C" and product "P" give
        /// ApplicationData\C\P; with neither attribute, the ApplicationData folder itself is
        /// returned.
        /// </summary>
        public static string GetUserStoragePath()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            var attributeCollection = entryAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributeCollection.Length == 1)
            {
                var companyInfo = (AssemblyCompanyAttribute)attributeCollection[0];
                basePath = Path.Combine(basePath, companyInfo.Company);
            }

            attributeCollection = entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attributeCollection.Length == 1)
            {
                var productInfo = (AssemblyProductAttribute)attributeCollection[0];
                basePath = Path.Combine(basePath, productInfo.Product);
            }

            // If creating the folder fails, the error is logged and the path is still returned, so
            // callers may get a folder that does not exist.
            if (!Directory.Exists(basePath))
            {
                try
                {
                    Directory.CreateDirectory(basePath);
                }
                catch (System.Exception ex)
                {
                    RsVLogger.Log("Unable to create directory for storing user specific data.", ex);
                }
            }

            return basePath;
        }

        #region Evnet handlers
        private void OnErrorOccurred(Exception exception, string message)
        {
            // The import error is stored before the event fires, so a handler reading
            // LastException sees this error.
            this.LastException = exception;
            this.ErrorOccurred?.Invoke(exception, message);
        }

        private void OnTaskCompleted()
        {
            this.TaskCompleted?.Invoke();
        }

        private void OnProgressChanged(int i)
        {
            ProgressChanged?.Invoke(i);
        }
        private void OnExportErrorOccurred(Exception exception, string message)
        {
            ExportErrorOccurred(exception, message, _exporter);
        }

        private void OnCsvExportErrorOccurred(Exception exception, string message)
        {
            ExportErrorOccurred(exception, message, _csvSessionExporter);
             
        }

        /// <summary>
        /// Shared by both exporters. The exporter is unsubscribed first, so it raises nothing
        /// further into this object; then the error is stored and forwarded.
        /// </summary>
        private void ExportErrorOccurred(Exception exception, string message, ThreadHandler exporter)
        {
            UnSubscribeEvents(exporter);
            this.LastException = exception;
            this.ErrorOccurred?.Invoke(exception, message);
        }

        private void OnExportTaskCompleted()
        {
            ExportTaskCompleted(_exporter);
        }

        private void OnCsvExportTaskCompleted()
        {
            ExportTaskCompleted(_csvSessionExporter);
        }

        private void ExportTaskCompleted(ThreadHandler exporter)
        {
            UnSubscribeEvents(exporter);
            this.TaskCompleted?.Invoke();
        }

        /// <summary>
        /// Removes both the X2 and the CSV variant of each handler because the exporter's kind is
        /// not checked. Removing a handler that was never added leaves the event unchanged.
        /// </summary>
        private void UnSubscribeEvents(ThreadHandler exporter)
        {
            exporter.TaskCompleted -= OnExportTaskCompleted;
            exporter.TaskCompleted -= OnCsvExportTaskCompleted;
            exporter.ProgressChanged -= OnExportProgressChanged;
            exporter.ErrorOccurred -= OnExportErrorOccurred;
            exporter.ErrorOccurred -= OnCsvExportErrorOccurred;
        }

        /// <summary>
        /// Both exporters report progress through this one handler, which passes the value on
        /// unchanged.
        /// </summary>
        private void OnExportProgressChanged(int i)
        {
            ProgressChanged?.Invoke(i);
        }
        #endregion
    }
}
