/*
 * Acts as the root of the domain layer, handing out the instrument, file, spreadsheet and session
 * controllers, the two handlers and the application settings. It also offers saving, checking,
 * recovering and removing previous state, plus logging helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.FileIO;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.Domain
{
    public interface IDomain : IDisposable, IThreadHandler, INotifyPropertyChanged
    {
        IInstrumentController InstrumentController { get; }
        IFileIO FileIO { get; }
        ISpreadsheetController SpreadsheetController { get; }
        ISessionController SessionController { get; }
        SessionsHandler SessionsHandler { get; }
        ConnectionsHandler ConnectionsHandler { get; }
        /// <summary>
        /// Session.Session is spelled out because, inside this namespace, the bare name Session
        /// resolves to the Session namespace, not to the type.
        /// </summary>
        List<Session.Session> RecoveredSessions { get; }
        void CrashInDomain();
        void TestLogging();
        void OpenLogFile();
        void RecoverPreviousState();
        bool PreviousStateExists();
        void RemovePreviousState();
        void SaveState();
        SettingsBase AppSettings { get; }
    }
}
