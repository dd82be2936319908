using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.InstrumentCommunication;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// Owns one session and holds the instrument and spreadsheet controllers that feed it.
    /// </summary>
    public interface ISessionController: INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// While true, instrument measurements are queued because this session is already showing
        /// live values.
        /// </summary>
        bool IsListeningToBaseUnitMeasurements { get; set; } //Currently instrument measurements are queued since the current session is already displaying live values
        string FileName { get; set; }
        Session Session { get; }
        string Id { get; }
        string InstrumentNameForReconnect { get; set; }
        int SessionNr { get; }

        PanelLayout CurrentPanelLayout { get; }

        ObservableCollection<IMeasurement> SelectedMeasurements { get; }
        IMeasurement SelectedMeasurement { get; set; }

        IList<Metadata> SelectedMeasurementData { get; }
        event Action<IMeasurement> MeasurementReceivedFromInstrument;
        event Action SessionDirtyChanged;
        event Action<IMeasurement> FirstMeasurementAdded;

        void StartNewSession(string filename);
        /// <summary>
        /// Starts from an existing Session instead of an empty one; filename becomes FileName.
        /// </summary>
        void StartNewSession(Session session, string filename);
        void SessionSavedAs(string filename);

        /// <summary>
        /// Measurements are added in the background and progress is reported through the given
        /// worker.
        /// </summary>
        void AddSessionMeasurementsWithProgress(Session session, System.ComponentModel.BackgroundWorker backgroundWorker = null);
        /// <summary>
        /// liveMeasurement separates values arriving live from stored or imported ones.
        /// </summary>
        void AddMeasurement(IMeasurement measurement, bool liveMeasurement);
        void DeleteSelectedMeasurements();
        void SelectLastMeasurement();

        ISpreadsheetController SpreadsheetController { get; }
        IInstrumentController InstrumentController { get; }
        /// <summary>
        /// Drops the reference to the instrument controller, after which InstrumentController is
        /// not used.
        /// </summary>
        void InvalidateInstrumentController();

        bool SessionDirty { get; set; }
        void ConnectInstrument(string name, ConnectionType connectionType);

        void AddPanelLayout(PanelLayout panelLayout);

        /// <summary>
        /// BulkMode is used when many measurements are added at once.
        /// </summary>
        bool BulkMode { get; set; }

        Visibility DataGridVisibility { get; set; }
        void CreateColumns(List<IMeasurement> measurements);
        void ForgetLastConnectedInstrument();

        //Remove incomplete measurement of the instrument 
        void RemoveLastIncompleteMeasurement();
        //Remove measurements that are still loading
        void RemoveLoadingMeasurements();
        void ClearMeasurements();
        bool ColumnLoaded { get; set; }
        /// <summary>
        /// Updates the measurement if it was changed, including channels/settings/etc.
        /// </summary>
        /// <param name="measurement">Measurement, that has been changed</param>
        void UpdateMeasurement(IMeasurement measurement);
        /// <summary>
        /// Select normal measurement from list(not from grid) after attatch/detatch probe
        /// when no other valid measurements left on screen
        /// </summary>
        /// <param name="measurement"></param>
        void SelectAnotherMeasurement(IMeasurement measurement);
        InstrumentType InstrumentType { get; }

        // Get incomplete measurement of the instrument
        event Action<IMeasurement> IncompleteMeasurementRemovedAtDisconnect;

        /// <summary>
        /// Raises InstrumentMovedAway when the instrument is moved off this session.
        /// </summary>
        void MoveAwayInstrument();

        event Action InstrumentMovedAway;
    }
}
