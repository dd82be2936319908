/*
 * Holds a device setting's id, key and name, plus a float value that only this assembly can
 * change. Each assignment to Data raises PropertyChanged for "Data", even when the value is
 * unchanged.
 */
using System.ComponentModel;

namespace R1Sdk.Settings
{
    public class Setting : INotifyPropertyChanged
    {
        private float data;

        public ushort Id { get; protected set; }
        public string Key { get; protected set; }
        public string Name { get; protected set; }

        internal float Data
        {
            get => data; set
            {
                data = value;
                OnPropertyChanged("Data");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
