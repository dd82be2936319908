using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Seldanor.View.Domain.Session;

namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// View model of the chart: the waveforms of the selected measurements of a session, and the
    /// significant digits of each signal for the selection statistics.
    /// </summary>
    public sealed class ChartViewModel : ViewModelBase
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private ISessionController sessionController;
        private bool updatePending;

        /// <summary>
        /// Significant digits by signal name (see <see cref="GetSignalName"/>).
        /// </summary>
        public Dictionary<string, int> SignificantDigits { get; } = new Dictionary<string, int>();

        /// <summary>
        /// The waveforms of the selected measurements, in the order of the selection.
        /// </summary>
        public IList<Waveform> Waveforms { get; private set; } = new List<Waveform>();

        /// <summary>
        /// The session whose selection is shown; the chart follows its selection.
        /// </summary>
        public ISessionController SessionController
        {
            get => sessionController;
            set
            {
                if (sessionController != null)
                {
                    sessionController.PropertyChanged -= SessionControllerOnPropertyChanged;
                    sessionController.SelectedMeasurements.CollectionChanged -= SelectedMeasurementsOnCollectionChanged;
                }

                sessionController = value;
                if (sessionController != null)
                {
                    sessionController.PropertyChanged += SessionControllerOnPropertyChanged;
                    sessionController.SelectedMeasurements.CollectionChanged += SelectedMeasurementsOnCollectionChanged;
                }

                UpdateWaveforms();
            }
        }

        /// <summary>
        /// The name of a signal with its unit, e.g. "Dose rate [uGy/s]"; the selection statistics
        /// derive the dose unit from it.
        /// </summary>
        public static string GetSignalName(Waveform waveform)
        {
            return string.IsNullOrEmpty(waveform.Unit) ? waveform.Label : waveform.Label + " [" + waveform.Unit + "]";
        }

        private void SessionControllerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The selected measurement is set again when its waveform has been fetched.
            if (e.PropertyName == "SelectedMeasurement")
            {
                UpdateWaveforms();
            }
        }

        private void SelectedMeasurementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateWaveforms();
        }

        /// <summary>
        /// A selection changes one measurement at a time; the waveforms are collected once after
        /// the changes, on the dispatcher thread.
        /// </summary>
        private void UpdateWaveforms()
        {
            if (updatePending)
            {
                return;
            }

            updatePending = true;
            dispatcher.BeginInvoke(new Action(() =>
            {
                updatePending = false;
                Waveforms = sessionController == null
                                ? new List<Waveform>()
                                : sessionController.SelectedMeasurements.Where(m => m.Waveforms != null).SelectMany(m => m.Waveforms).ToList();

                SignificantDigits.Clear();
                foreach (var waveform in Waveforms)
                {
                    SignificantDigits[GetSignalName(waveform)] = waveform.Digits;
                }

                OnPropertyChanged("Waveforms");
            }));
        }
    }
}
