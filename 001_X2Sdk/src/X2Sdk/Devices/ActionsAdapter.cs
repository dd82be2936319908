/*
 * Supplies sensor actions for base units that do not support actions themselves. The adapter
 * listens to the base unit's connect and disconnect events, and through them to each sensor's
 * property changes and each survey sensor's mode changes. On a status or survey-mode change it
 * rebuilds that sensor's fixed action list with GetActions and raises SensorActionsReceived.
 * PerformAction maps the built-in action keys to direct base-unit calls and sends any other key as
 * an empty file write under /actions. Once the base unit reports that it supports actions, each
 * handler detaches itself on its next call instead of publishing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NLog;
using X2Sdk.Interfaces;
using X2Sdk.Models;

namespace X2Sdk.Devices
{
    /// <summary>
    /// Class to collect all logic required to handle actions supported by the Ambient Sensor and Survey Sensor.
    /// </summary>
    /// <remarks>
    /// This purpose of this class is to provide backwards compatibility with the SDK and clients written before
    /// the base unit introduced support for 'actions'.
    /// </remarks>
    /// <seealso cref="System.IDisposable" />
    internal class ActionsAdapter : IDisposable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Action keys produced by GetActions and matched by PerformAction; the two must stay in
        /// step, since a key PerformAction does not match falls through to the file write.
        /// </summary>
        private const string keyStore = "Store";
        private const string keyActivation = "Activation";
        private const string keyStartStop = "StartStop";
        private const string keyZeroAdjust = "ZeroAdjust";
        private const string keyZeroReset = "ZeroReset";

        private readonly BaseUnit myBaseUnit;

        /// <summary>
        /// Carries the sensor key and its freshly built action list; it is raised from sensor event
        /// handlers, so it runs on whatever thread raised the sensor event.
        /// </summary>
        internal event Action<string, Collection<SensorAction>> SensorActionsReceived;

        /// <summary>
        /// Subscribes at construction; Dispose removes these two subscriptions.
        /// </summary>
        internal ActionsAdapter(BaseUnit baseUnit)
        {
            myBaseUnit = baseUnit;
            myBaseUnit.SensorConnected += MyBaseUnitOnSensorConnected;
            myBaseUnit.SensorDisconnected += MyBaseUnitOnSensorDisconnected;
        }

        /// <summary>
        /// Every connected sensor gets a Status watcher; survey sensors also get a mode watcher so
        /// the StartStop toggle state can be republished.
        /// </summary>
        private void MyBaseUnitOnSensorConnected(Sensor sensor)
        {
            sensor.PropertyChanged += SensorOnPropertyChanged;

            var surveySensor = sensor as SurveySensor;
            if (surveySensor == null)
            {
                return;
            }

            surveySensor.SurveyModeChanged += SurveySensorOnSurveyModeChanged;
        }

        /// <summary>
        /// Mirrors the connect handler so a disconnected sensor no longer triggers action updates;
        /// a null sensor is ignored.
        /// </summary>
        private void MyBaseUnitOnSensorDisconnected(Sensor sensor)
        {
            if (sensor == null)
            {
                return;
            }
            
            sensor.PropertyChanged -= SensorOnPropertyChanged;

            var surveySensor = sensor as SurveySensor;
            if (surveySensor == null)
            {
                return;
            }

            surveySensor.SurveyModeChanged -= SurveySensorOnSurveyModeChanged;
        }

        /// <summary>
        /// The arguments carry no sender, so to detach it looks up the sensor keyed Survey among
        /// the base unit's sensors; if none is found the handler stays attached.
        /// </summary>
        private void SurveySensorOnSurveyModeChanged(SurveySensor.SurveyModeChangedArgs args)
        {
            // Only an explicit true counts as actions support; then the base unit supplies actions
            // itself and this adapter stops listening.
            if (myBaseUnit.BuSupportsActions == true)
            {
                var s = myBaseUnit?.Sensors.FirstOrDefault(sensor => sensor.Key == "Survey");
                if (s == null)
                {
                    return;
                }
                (s as SurveySensor).SurveyModeChanged -= SurveySensorOnSurveyModeChanged;
                return;
            }

            var actions = GetActions("Survey");
            SensorActionsReceived?.Invoke("Survey", actions);
        }

        /// <summary>
        /// Reacts only to Status changes, because availability in GetActions depends on the sensor
        /// being Ready.
        /// </summary>
        private void SensorOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Sensor.Status))
            {
                return;
            }

            if (myBaseUnit.BuSupportsActions == true)
            {
                (sender as Sensor).PropertyChanged -= SensorOnPropertyChanged;
                return;
            }

            var sensorKey = (sender as Sensor).Key;
            var actions = GetActions(sensorKey);
            SensorActionsReceived?.Invoke(sensorKey, actions);
        }

        /// <summary>
        /// Builds a new collection on each call. Example: for key Survey with a Ready survey sensor
        /// whose mode state is Measuring, it returns available ZeroAdjust and ZeroReset actions
        /// plus a StartStop toggle with state true; keys other than Light, Survey and Volt yield an
        /// empty collection.
        /// </summary>
        internal Collection<SensorAction> GetActions(string sensorKey)
        {
            // True only when a sensor with this key exists and its status is Ready; no such sensor
            // or a null sensor list gives false.
            var isAvailable = myBaseUnit?.Sensors?.FirstOrDefault(sensor => sensor.Key == sensorKey && sensor.Status == SensorStatus.Ready) != null;
            var list = new Collection<SensorAction>();
            
            if (sensorKey == "Light")
            {
                list.Add(new SensorAction(keyStore, "", isAvailable));
            }
            else if (sensorKey == "Survey")
            {
                list.Add(new SensorAction(keyZeroAdjust, ">0<", isAvailable));
                list.Add(new SensorAction(keyZeroReset, ">0<", isAvailable));
                // Toggle state is true only while the survey sensor's mode state is Measuring; a
                // missing sensor or mode yields false.
                list.Add(new ToggleSensorAction( keyStartStop, "", isAvailable, "Start", "Stop", 
                        (myBaseUnit?.Sensors?.FirstOrDefault(sensor => sensor.Key == sensorKey) as SurveySensor)?.SurveyMode?.State == SurveyState.Measuring));
            }
            else if (sensorKey == "Volt")
            {
                // The Volt toggle is always reported as available and off, whatever the sensor's
                // status.
                log.Debug("Uses default Volt actions when not found on base unit.");
                // Hardcoded action for backwards compatibility with BUs only supporting old actions system.
                list.Add(new ToggleSensorAction(keyActivation, keyActivation, true, "Activate", "Deactivate", false));
            }

            return list;
        }

        /// <summary>
        /// Built-in keys are checked before the file write, so they never reach the connection; the
        /// sensor key matters only for StartStop and the file path.
        /// </summary>
        public void PerformAction(string sensorKey, string actionKey, Interfaces.ISdkConnection connection)
        {
            if (actionKey == keyStore)
            {
                myBaseUnit.StoreMeasurement();
                return;
            }

            if (actionKey == keyZeroAdjust)
            {
                myBaseUnit.ZeroAdjustSurvey();
                return;
            }

            if (actionKey == keyZeroReset)
            {
                myBaseUnit.ZeroResetSurvey();
                return;
            }

            // Direction comes from the current survey state, not a stored toggle: Measuring stops
            // recording, and anything else, including a missing sensor, starts it.
            if (actionKey == keyStartStop)
            {
                if ((myBaseUnit?.Sensors?.FirstOrDefault(sensor => sensor.Key == sensorKey) as SurveySensor)?.SurveyMode?.State == SurveyState.Measuring)
                {
                    myBaseUnit.StopRecordSurvey();
                    return;
                }

                myBaseUnit.StartRecordSurvey();
                return;
            }

            // Any other key is forwarded as an empty write to /actions/{sensorKey}/{actionKey},
            // for example /actions/Volt/Activation.
            connection.WriteFile($"/actions/{sensorKey}/{actionKey}", new byte[0], null, 2500L);
        }

        public void Dispose()
        {
            myBaseUnit.SensorConnected -= MyBaseUnitOnSensorConnected;
            myBaseUnit.SensorDisconnected -= MyBaseUnitOnSensorDisconnected;
        }
    }
}
