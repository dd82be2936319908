/*
 * Holds one instrument's display data (name, key, two icons, state and connection type) and
 * announces changes through PropertyChanged. Every property setter stores the value and then
 * passes the change to the shared PropertyChangedHelper, even when the new value equals the old
 * one. SetInstrumentStateIgnoreSame is the way to change InstrumentState without raising a
 * redundant notification.
 */
using System.ComponentModel;
using System.Drawing;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public sealed class InstrumentStatus : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string name;
        private Image instrumentIcon;
        private Image lightInstrumentIcon;
        private InstrumentStates instrumentState;
        private ConnectionType connectionType;
        private string key;

        public Image InstrumentIcon
        {
            get { return instrumentIcon; }
            set
            {
                instrumentIcon = value;
                OnPropertyChanged(nameof(InstrumentIcon));
            }
        }

        public Image LightImageInstrumentIcon
        {
            get { return lightInstrumentIcon; }
            set
            {
                lightInstrumentIcon = value;
                OnPropertyChanged(nameof(LightImageInstrumentIcon));
            }
        }

        public InstrumentStates InstrumentState
        {
            get { return instrumentState; }
            set
            {
                instrumentState = value;
                OnPropertyChanged(nameof(InstrumentState));
            }
        }

        /// <summary>
        /// Compares with the current state first, so repeated reports of the same state raise no
        /// event, whereas the plain InstrumentState setter raises one on every assignment.
        /// </summary>
        public void SetInstrumentStateIgnoreSame(InstrumentStates state)
        {
            if (state == InstrumentState) return;
            InstrumentState = state;
        }

        public ConnectionType ConnectionType
        {
            get { return connectionType; }
            set
            {
                connectionType = value;
                OnPropertyChanged(nameof(ConnectionType));
            }
        }

        public string Key
        {
            get { return key; }
            set
            {
                key = value;
                OnPropertyChanged(nameof(Key));
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Computed from key on each read. The Key setter announces only Key, so listeners bound to
        /// IsX2 are not told when its result changes.
        /// </summary>
        public bool IsX2 => key == "BaseUnit";

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedHelper.Instance.OnPropertyChanged(this, propertyName, PropertyChanged);
        }
    }
}
