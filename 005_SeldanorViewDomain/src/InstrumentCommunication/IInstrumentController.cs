/*
 * Declares the operations the application performs on a connected instrument. These cover starting
 * and ending the connection, reading status, identity and firmware, and reading and writing probe
 * settings and the clock. They also cover listing and importing sessions and measurements, survey
 * mode, firmware updates and field calibration. Data pushed by the instrument arrives through
 * events such as LiveValueReceived, SurveyModeChanged, DoseBarChanged and
 * CalibrationValueReceived, and failures arrive through InstrumentFailure and LocalErrorOccurred.
 * As the member comments state, import work belongs between PrepareForImport and ResetAfterImport.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public interface IInstrumentController: IThreadHandler, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// This event carries only a message, whereas the inherited ErrorOccurred from
        /// IThreadHandler also passes the Exception.
        /// </summary>
        event Action<string> LocalErrorOccurred;

        event EventHandler<InstrumentFailureArgs> InstrumentFailure;

        event Action<IInstrumentController> InstrumentInitialized;
        event Action<LiveValue> LiveValueReceived;
        event Action<SurveyModeChangedArgs> SurveyModeChanged;
        event Action<DoseBarChangedArgs> DoseBarChanged;

        InstrumentStatus InstrumentStatus { get; }
        /// <summary>
        /// The type is nested inside BaseInstrumentController, so this interface depends on that
        /// class.
        /// </summary>
        BaseInstrumentController.ProbeStatusCollection ProbeStatus { get;  }
        byte[] InstrumentInfo { get; }
        BuFirmware InstrumentFirmware { get; }
        Identity InstrumentIdentity { get; }
        void StartInit();

        void DisconnectBu();

        int? SensorInterfaceGeneration { get; }

        ProbeSettings GetProbeSettings();
        void SetProbeSettings(ProbeSettings settings);
        /// <summary>
        /// Each entry pairs a string with a DateTime, and the string is the same type GetSession
        /// takes as its sessionId.
        /// </summary>
        ReadOnlyCollection<KeyValuePair<string, DateTime>> GetSessionList();
        SimpleSession GetSession(string sessionId);
        /// <summary>
        /// Order import cancel
        /// </summary>
        void CancelImport();
        void RetrieveMeasurements(List<MeasurementIdentifier> selectedMeasurements);
        void UpdateFirmwareVersion(FileStream file);
        UpdateCheck UpdatePossible();
        void StoreMeasurement();

        string ConnectionAddress { get; }
        bool MayReconnect { get; }
        bool IsActionButtonVisible { get; }

        bool IsConnectedToSurvey { get; }
        bool IsSurveyMeasureOngoing { get; }
        SurveyMode CurrentSurveyMode { get; }
        Dictionary<string, string> ParameterKeyNames { get; }

        ISessionController SessionController { get; set; }
        string DisplayId { get; }
        string DisplayName { get; }
        void SetDateTime(DateTime dateTime);
        DateTime GetDateTime();
        /// <summary>
        /// The handler receives the controller itself, so it can call SetDateTime on that instance
        /// directly.
        /// </summary>
        event Action<IInstrumentController> TimeNeedsToBeSynchronized;
        byte[] GetInstrumentLogsAsZip();

        bool CanUpdateFirmware { get; }
        bool AllowFirmwareUpdate { get; }

        /// <summary>
        /// Get the type of the connected instrument
        /// </summary>
        InstrumentType InstrumentType { get; }


        /// <summary>
        /// Gets the threshold for ongoing data
        /// </summary>
        int RemainingWaitTimeForOngoingData { get; }

        /// <summary>
        /// Prepare instrument for import. Stops background polling etc.
        /// </summary>
        void PrepareForImport();
        /// <summary>
        /// Resets the instrument after import
        /// </summary>
        void ResetAfterImport();

        void PerformAction(string sensorKey, string actionKey);

        List<PanelLayout> GetPanelLayouts();

        bool IsSupportingFieldCalibration { get; }

        /// <summary>
        /// lidType and both percent arguments are bytes, which limits each to the range 0 to 255.
        /// </summary>
        void StartFieldCalibration(byte lidType, byte gmCfPercent, byte ssCfPercent);
        void StopFieldCalibration();
        event Action<CalibrationPreviewReport> CalibrationValueReceived;

        /// <summary>
        /// Takes the same three byte values as StartFieldCalibration, plus enableCf.
        /// </summary>
        void WriteFieldCalibration(bool enableCf, byte lidType, byte gmCfPercent, byte ssCfPercent);
    }
}
