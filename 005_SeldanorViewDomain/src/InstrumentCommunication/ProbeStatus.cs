/*
 * Tracks the status of a single probe for display. UpdateStatus fills it from an X2Sdk Sensor and
 * UpdateSettings sets its ProbeSettings. Setters raise PropertyChanged through the shared
 * PropertyChangedHelper only when the value actually differs, except Actions, which notifies on
 * every assignment. RemoveStatus blanks the identity and settings but leaves State, Type, icon and
 * actions as they were.
 */
using System.ComponentModel;
using System.Drawing;
using X2Sdk.Devices;
using X2Sdk.Models;
using Seldanor.View.Domain.Utilities;
using System.Collections.ObjectModel;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public sealed class ProbeStatus : INotifyPropertyChanged
    {
        public enum ProbeState
        {
            Disconnected,
            Failed,
            NotReady,
            Ready
        }

        public enum ProbeType
        {
            Intermittent,
            Continuous
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ProbeState state;
        private ProbeType type;
        private string key;
        private string name;
        private ProbeSettings probeSettings;
        private Image probeIcon;
        private ObservableCollection<SensorAction> actions;

        public ProbeType Type
        {
            get { return type; }
            set
            {
                if (type == value) return;
                type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public Image ProbeIcon
        {
            get { return probeIcon; }
            set
            {
                if (probeIcon == value) return;
                probeIcon = value;
                OnPropertyChanged(nameof(ProbeIcon));
            }
        }

        public ProbeState State
        {
            get { return state; }
            set
            {
                if (state == value) return;
                state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public string Key
        {
            get { return key; }
            set
            {
                if (key == value) return;
                key = value;
                OnPropertyChanged(nameof(Key));
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name == value) return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public ProbeSettings ProbeSettings
        {
            get { return probeSettings; }
            set
            {
                // Casting both sides to object forces a reference comparison, so any equality
                // operator ProbeSettings defines is bypassed. An equal but distinct settings
                // instance still raises a notification.
                if ((object)probeSettings == (object)value) return;
                probeSettings = value;
                OnPropertyChanged(nameof(ProbeSettings));
            }
        }

        public ObservableCollection<SensorAction> Actions
        {
            get { return actions; }
            set
            {
                // There is no equality check here, so reassigning the same collection instance
                // still raises a notification for Actions.
                actions = value;
                OnPropertyChanged(nameof(Actions));
            }
        }

        public void RemoveStatus()
        {
            // The chained assignment sets Name to empty first, then Key. Each raises its own
            // notification unless it was already empty.
            Key = Name = string.Empty;
            ProbeSettings = null;
        }

        public void UpdateSettings(ProbeSettings settings)
        {
            ProbeSettings = settings;
        }

        public void UpdateStatus(Sensor sensor)
        {
            // Key and Name are copied before the status mapping because the Failed branch
            // overwrites Name. For a failed sensor, Name can therefore change twice: first to the
            // sensor's name, then to the fixed failure message.
            Key = sensor.Key;
            Name = sensor.Name;
            // Any status not listed in these cases leaves State at its previous value.
            switch (sensor.Status)
            {
                case SensorStatus.Disconnected:
                    State = ProbeState.Disconnected;
                    break;
                case SensorStatus.Failed:
                    State = ProbeState.Failed;
                    Name = "Self test failed";
                    break;
                case SensorStatus.Booting:
                    State = ProbeState.NotReady;
                    break;
                case SensorStatus.Ready:
                    State = ProbeState.Ready;
                    break;
            }
            // Any sensor type other than Continuous maps to Intermittent.
            if (sensor.Type == SensorType.Continuous)
            {
                Type = ProbeType.Continuous;
            }
            else
            {
                Type = ProbeType.Intermittent;
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedHelper.Instance.OnPropertyChanged(this, propertyName, PropertyChanged);
        }
    }
}
