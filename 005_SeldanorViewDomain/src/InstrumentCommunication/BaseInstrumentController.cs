/*
 * Abstract base for instrument controllers. It holds the instrument status, the probe list and the
 * labels of value keys. Members an instrument may lack are virtual and either return a neutral
 * value or throw NotSupportedException. RetrieveMeasurements runs the subclass's
 * RetrieveAndConvertMeasurements through ThreadHandler.DoWork, logs how many measurements failed,
 * then refreshes ParameterKeyNames and hands each measurement to SessionController. CancelImport
 * only forwards to CancelRetrieveMeasurements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    /// <summary>
    /// State, events and the retrieval of stored measurements shared by the X2 and R1 controllers.
    /// Members only one instrument supports have defaults here that the other instrument keeps.
    /// </summary>
    public abstract class BaseInstrumentController : ThreadHandler, IInstrumentController
    {
        /// <summary>
        /// The probes of one instrument; the string indexer gives the probe with that key, or null.
        /// </summary>
        public sealed class ProbeStatusCollection : ObservableCollection<InstrumentCommunication.ProbeStatus>
        {
            public InstrumentCommunication.ProbeStatus this[string key]
            {
                // A linear search; if two probes share a key, the first one in the collection is
                // returned.
                get { return this.FirstOrDefault(x => x.Key == key); }
            }
        }

        /// <summary>
        /// The collections are created here and their setters are private, so they are never null
        /// and keep the same instances for the controller's lifetime; handlers attached to
        /// ProbeStatus stay attached.
        /// </summary>
        protected BaseInstrumentController(InstrumentStatus instrumentStatus)
        {
            InstrumentStatus = instrumentStatus;
            ProbeStatus = new ProbeStatusCollection();
            ParameterKeyNames = new Dictionary<string, string>();
        }

        public abstract event PropertyChangedEventHandler PropertyChanged;
        public abstract event Action<IInstrumentController> InstrumentInitialized;
        public abstract event Action<SurveyModeChangedArgs> SurveyModeChanged;
        public abstract event Action<DoseBarChangedArgs> DoseBarChanged;
        public abstract event Action<string> LocalErrorOccurred;
        public virtual event EventHandler<InstrumentFailureArgs> InstrumentFailure;
        public virtual event Action<LiveValue> LiveValueReceived;
        public virtual event Action<IInstrumentController> TimeNeedsToBeSynchronized;
        /// <summary>
        /// Not virtual, so only this class can raise it, through OnCalibrationValueReceived.
        /// </summary>
        public event Action<CalibrationPreviewReport> CalibrationValueReceived;

        public InstrumentStatus InstrumentStatus { get; private set; }
        public ProbeStatusCollection ProbeStatus { get; private set; }
        public byte[] InstrumentInfo { get; protected set; }
        public virtual Identity InstrumentIdentity { get; protected set; }
        public string DisplayId { get; protected set; }
        public string DisplayName { get; protected set; }

        /// <summary>
        /// Measurement value keys and the labels they were last received with.
        /// </summary>
        public Dictionary<string, string> ParameterKeyNames { get; private set; }

        /// <summary>
        /// Must be set before the work queued by RetrieveMeasurements runs, because each read
        /// measurement is added to it.
        /// </summary>
        public abstract ISessionController SessionController { get; set; }
        public abstract BuFirmware InstrumentFirmware { get; }
        public abstract InstrumentType InstrumentType { get; }
        public abstract bool MayReconnect { get; }
        public abstract bool IsActionButtonVisible { get; }
        public abstract bool IsConnectedToSurvey { get; }
        public abstract bool IsSurveyMeasureOngoing { get; }
        public abstract SurveyMode CurrentSurveyMode { get; }

        /// <summary>
        /// Neutral values for instruments without these features: no sensor interface generation,
        /// no address, no firmware update, no waiting time and no field calibration.
        /// </summary>
        public virtual int? SensorInterfaceGeneration => null;
        public virtual string ConnectionAddress => string.Empty;
        public virtual bool CanUpdateFirmware => false;
        public virtual bool AllowFirmwareUpdate => false;
        public virtual int RemainingWaitTimeForOngoingData => 0;
        public virtual bool IsSupportingFieldCalibration => false;

        public abstract ProbeSettings GetProbeSettings();
        public abstract void SetProbeSettings(ProbeSettings settings);
        public abstract ReadOnlyCollection<KeyValuePair<string, DateTime>> GetSessionList();
        public abstract SimpleSession GetSession(string sessionId);
        public abstract void StoreMeasurement();
        public abstract byte[] GetInstrumentLogsAsZip();
        public abstract void PrepareForImport();
        public abstract void ResetAfterImport();
        public abstract void PerformAction(string sensorKey, string actionKey);
        public abstract List<PanelLayout> GetPanelLayouts();
        public abstract void Dispose();

        /// <summary>
        /// Reads the selected measurements from the instrument, reporting progress; the count of
        /// measurements that could not be read is passed back through corruptMeasurements.
        /// </summary>
        protected abstract List<IMeasurement> RetrieveAndConvertMeasurements(ref int corruptMeasurements, List<MeasurementIdentifier> selectedMeasurements, int totalMeasurements);

        protected abstract void CancelRetrieveMeasurements();

        /// <summary>
        /// Initialization that runs after construction; instruments that initialize while being
        /// constructed have nothing to do here.
        /// </summary>
        public virtual void StartInit()
        {
        }

        public virtual void DisconnectBu()
        {
        }

        /// <summary>
        /// An instrument that does not override these operations throws NotSupportedException,
        /// whereas the properties above only return neutral values.
        /// </summary>
        public virtual void UpdateFirmwareVersion(FileStream file)
        {
            throw new NotSupportedException();
        }

        public virtual UpdateCheck UpdatePossible()
        {
            // Null here means the instrument offers no update check.
            return null;
        }

        public virtual void SetDateTime(DateTime dateTime)
        {
            throw new NotSupportedException();
        }

        public virtual DateTime GetDateTime()
        {
            throw new NotSupportedException();
        }

        public virtual void StartFieldCalibration(byte lidType, byte gmCfPercent, byte ssCfPercent)
        {
            throw new NotSupportedException();
        }

        public virtual void StopFieldCalibration()
        {
            throw new NotSupportedException();
        }

        public virtual void WriteFieldCalibration(bool enableCf, byte lidType, byte gmCfPercent, byte ssCfPercent)
        {
            throw new NotSupportedException();
        }

        public void CancelImport()
        {
            // What cancelling does, and whether it stops a running read, depends on the subclass.
            CancelRetrieveMeasurements();
        }

        /// <summary>
        /// Runs on the background worker; the read measurements go into this controller's session
        /// as stored, not live, measurements before TaskCompleted is raised.
        /// </summary>
        public void RetrieveMeasurements(List<MeasurementIdentifier> selectedMeasurements)
        {
            DoWork(() =>
            {
                // Starts at 0, and the subclass raises it through ref for each measurement it
                // cannot read; the total it receives is the number selected.
                var corruptMeasurements = 0;
                var measurements = RetrieveAndConvertMeasurements(ref corruptMeasurements, selectedMeasurements, selectedMeasurements.Count);
                // Logged only when something failed; the measurements that were read are still
                // added.
                if (corruptMeasurements > 0)
                {
                    RsVLogger.Log(string.Format("{0} of {1} measurements could not be read from {2}.", corruptMeasurements, selectedMeasurements.Count, DisplayId));
                }
                foreach (var measurement in measurements)
                {
                    // The labels are updated before each measurement reaches the session
                    // controller, so its keys are already in ParameterKeyNames.
                    UpdateParameterKeyNames(measurement);
                    SessionController.AddMeasurement(measurement, false);
                }
            });
        }

        protected void UpdateParameterKeyNames(IMeasurement measurement)
        {
            foreach (var value in measurement.ScaledValues)
            {
                // Assigning through the indexer adds a new key or overwrites an existing one
                // without throwing, so the most recent label wins.
                ParameterKeyNames[value.Key] = value.Label;
            }
        }

        protected void OnCalibrationValueReceived(CalibrationPreviewReport report)
        {
            // Does nothing when no handler is attached.
            CalibrationValueReceived?.Invoke(report);
        }
    }
}
