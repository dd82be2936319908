/*
 * Serves as the application's domain root. The constructor stores the UI dispatcher in
 * PropertyChangedHelper, builds the connections handler, file I/O and sessions handler, and then
 * subscribes to active-session changes. The session, instrument and spreadsheet controller
 * properties are all read through the active session, and their change notifications are raised
 * again whenever the active session switches or reports a new instrument controller. Crash
 * recovery uses numbered backup files in user storage: SaveState writes one per session starting
 * at 1, PreviousStateExists probes the first, RecoverPreviousState reads them back in order and
 * deletes each, and RemovePreviousState deletes them without reading.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using OfficeApplication;
using R1Sdk;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.FileIO;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.Language;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.Domain
{
    public sealed class SelvoDorDomain : ThreadHandler, IDomain, INotifyPropertyChanged
    {
        private readonly int myFileVersion;
        private readonly SettingsBase myAppSettings;
        /// <summary>
        /// Template name for the backups; only its stem is used, through
        /// GetIndexedCrashRecoveryFileName.
        /// </summary>
        private static readonly string crashRecoveryFilename =
            Path.Combine(Seldanor.View.Domain.FileIO.FileIO.GetUserStoragePath(),
                         "crashRecovery.bak");

        /// <summary>
        /// Filled by RecoverPreviousState with one entry per backup read; it is never cleared here,
        /// so a repeated recovery appends to it.
        /// </summary>
        public List<Session.Session> RecoveredSessions { get; private set; }

        public static Dispatcher UiDispatcher
        {
            get { return PropertyChangedHelper.UIDispatcher; }
        }

        public IInstrumentController InstrumentController
        {
            // This accessor and the two below return null instead of throwing while there is no
            // active session.
            get { return SessionController == null ? null : SessionController.InstrumentController; }
        }

        public FileIO.IFileIO FileIO { get; private set; }

        public ISpreadsheetController SpreadsheetController
        {
            get { return SessionController == null ? null : SessionController.SpreadsheetController; }
        }

        public ISessionController SessionController
        {
            get { return SessionsHandler == null ? null : SessionsHandler.ActiveSession; }
        }

        public SessionsHandler SessionsHandler { get; private set; }
        public ConnectionsHandler ConnectionsHandler { get; private set; }

        public SelvoDorDomain(Dispatcher dispatcher, SettingsBase appSettings, int fileVersion)
        {
            myFileVersion = fileVersion;
            myAppSettings = appSettings;
            // The dispatcher is held statically in PropertyChangedHelper, so UiDispatcher reflects
            // the last domain constructed.
            PropertyChangedHelper.UIDispatcher = dispatcher;

            RecoveredSessions = new List<Session.Session>();

            ConnectionsHandler = new ConnectionsHandler(this, appSettings, dispatcher);
            FileIO = new FileIO.FileIO(fileVersion);
            SessionsHandler = new SessionsHandler(this, dispatcher, fileVersion);
            SessionsHandler.ActiveSessionChanged += SessionsHandlerActiveSessionChanged;
        }

        /// <summary>
        /// obj holds the previous controller at index 0 and the new one at index 1. Moving the
        /// handler keeps only the active session's changes forwarded, and all three derived
        /// properties are announced because each reads through the active session.
        /// </summary>
        private void SessionsHandlerActiveSessionChanged(Session.ISessionController[] obj)
        {
            if(obj[0] != null)
            {
                obj[0].PropertyChanged -= SessionControllerPropertyChanged;
            }
            if(obj[1] != null)
            {
                obj[1].PropertyChanged += SessionControllerPropertyChanged;
            }
            OnPropertyChanged("SessionController");
            OnPropertyChanged("InstrumentController");
            OnPropertyChanged("SpreadsheetController");
        }

        private void SessionControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only InstrumentController is forwarded; other session property changes do not reach
            // this object's listeners.
            if(e.PropertyName == "InstrumentController")
            {
                OnPropertyChanged("InstrumentController");
            }
        }

        public void Dispose()
        {
            try
            {
                // An exception from any controller ends the loop and is discarded, so Dispose
                // itself never throws.
                foreach(IInstrumentController controller in ConnectionsHandler.EveryInstrumentController)
                {
                    controller.Dispose();
                }
            }
            catch(Exception)
            { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public SettingsBase AppSettings { get { return myAppSettings; } }

        private void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void CrashInDomain()
        {
            int[] values = new int[2];
            values[2] = 2;
        }

        public void TestLogging()
        {
            try
            {
                // Thrown on purpose so the catch block logs a real exception and then opens the
                // log file.
                throw new Exception("Testing to throw an exception, catch it, log it and display the logfile.");
            }
            catch(Exception ex)
            {
                RsVLogger.Log("The exception was caught in SelvoDorDomain.ThrowExceptionCatchLogAndOpenLogfile()", ex);
                RsVLogger.OpenLogFile();
            }
        }

        public void OpenLogFile()
        {
            RsVLogger.OpenLogFile();
        }

        public void RecoverPreviousState()
        {
            // The scan runs through DoWork, inherited from ThreadHandler.
            DoWork(() =>
                    {
                        int sessionCounter = 1;
                        string filename = GetIndexedCrashRecoveryFileName(sessionCounter);
                        // Reading stops at the first missing index, so backups must be numbered
                        // contiguously from 1, as SaveState writes them. For example, files 1 and
                        // 2 present with 3 absent yields two recovered sessions.
                        while(FileIO.FileExists(filename))
                        {
                            try
                            {
                                using(FileStream fs = new FileStream(filename, FileMode.Open))
                                {
                                    RecoveredSessions.Add(SessionReader.ReadSession(fs, myFileVersion));
                                }
                            }
                            catch(Exception)
                            {
                                // Any read failure becomes an InvalidDataException with a
                                // localized message and ends the scan; sessions already read stay
                                // in RecoveredSessions.
                                throw new InvalidDataException(Strings.Domain_CouldNotRecoverState);
                            }
                            finally
                            {
                                // The file is deleted whether or not it was read, so the same
                                // backup is never read twice.
                                File.Delete(filename);
                            }

                            filename = GetIndexedCrashRecoveryFileName(++sessionCounter);
                        }
                    });
        }

        public bool PreviousStateExists()
        {
            // Only index 1 is probed, which matches the contiguous numbering that
            // RecoverPreviousState relies on.
            string filename = GetIndexedCrashRecoveryFileName(1);
            return FileIO.FileExists(filename);
        }

        public void RemovePreviousState()
        {
            int sessionCounter = 1;
            // Files are checked in the order Directory.GetFiles returns them, and the counter
            // advances only on a match, so a file is deleted only when it is the next expected
            // index at that point in the listing; any error is ignored.
            string[] files = Directory.GetFiles(Seldanor.View.Domain.FileIO.FileIO.GetUserStoragePath());
            try
            {
                foreach(string file in files)
                {
                    if(file.Equals(GetIndexedCrashRecoveryFileName(sessionCounter)))
                    {
                        File.Delete(GetIndexedCrashRecoveryFileName(sessionCounter++));
                    }
                }
            }
            catch(Exception)
            {
                /*Don't care*/
            }
        }

        public void SaveState()
        {
            if(!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }

            // Indices start at 1 and follow the AllSessionControllers order, giving the contiguous
            // set that RecoverPreviousState expects.
            int sessionCounter = 1;
            // Saving: save the sessions but not the InstrumentController.
            foreach(var session in SessionsHandler.AllSessionControllers)
            {
                string filename = GetIndexedCrashRecoveryFileName(sessionCounter);
                FileIO.ExportSession(filename, session, myFileVersion, false);
                sessionCounter++;
            }
        }

        private static string GetIndexedCrashRecoveryFileName(int sessionNr)
        {
            // Strips the four-character .bak extension and inserts the index; for example,
            // crashRecovery.bak with sessionNr 3 becomes crashRecovery3.bak in the same folder.
            return crashRecoveryFilename.Remove(crashRecoveryFilename.Length - 4) + sessionNr + ".bak";
        }
    }
}
