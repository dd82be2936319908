/*
 * Represents one sensor on a base unit, holding its key, name, type, status, settings, icon and
 * panel layout and reporting changes through INotifyPropertyChanged. BaseUnit creates instances
 * when a sensor connects and passes pushed state and settings into UpdateSensorState and
 * UpdateSensorSettings. The icon and layout are read once, synchronously, during construction.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using X2Sdk.Constants;
using X2Sdk.Interfaces;
using X2Sdk.Models;
using X2Sdk.Translators;

namespace X2Sdk.Devices
{
    public class Sensor : INotifyPropertyChanged
    {
        #region Fields and constants

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Property names passed with PropertyChanged, so subscribers can compare against these
        /// constants.
        /// </summary>
        public const string SettingsPropertyName = "Settings";
        public const string StatusPropertyName = "Status";

        #endregion Fields and constants

        /// <summary>
        /// Kept for subclasses such as SurveySensor, which write to the device after construction.
        /// </summary>
        protected ISdkConnection connection;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        public string Key { get; private set; }

        public SensorType Type { get; private set; }

        public SensorStatus Status { get; private set; }

        public SensorSettings Settings { get; private set; }

        public string Name { get; private set; }

        public Bitmap Icon { get; private set; }

        public PanelLayout PanelLayout { get; private set; }

        #endregion Properties

        /// <summary>
        /// Throws on a null connection, key or name. The icon and layout reads block on the device,
        /// and any failure propagates out of the constructor, so no sensor is created.
        /// </summary>
        internal Sensor(ISdkConnection connection, string key, string name, SensorType type, SensorStatus status)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            this.Key = key;
            this.Name = name;
            Type = type;
            Status = status;

            ReadMetaFiles(connection);
            ReadPanelLayout(connection);

            // The reads above use the parameter, so this field is set only after they succeed.
            this.connection = connection;
        }

        internal void UpdateSensorState(SensorState state)
        {
            // Rejects state meant for a different sensor key.
            if (this.Key != state.Key)
            {
                throw new ArgumentException("State is for sensor key \"" + state.Key + "\" and not \"" + this.Key + "\" as expected.");
            }

            // An unchanged status neither updates anything nor raises an event.
            if (Status == state.Status)
            {
                return;
            }

            Status = state.Status;
            log.Debug("Status of {0} changed to {1}.", Name, Status);
            OnPropertyChanged(StatusPropertyName);
        }

        internal void UpdateSensorSettings(SensorSettings settings)
        {
            if (this.Key != settings.SensorKey)
            {
                // Rejects settings meant for a different sensor key.
                throw new ArgumentException("Settings is for sensor key \"" + settings.SensorKey + "\" and not \"" + this.Key + "\" as expected.");
            }

            // Always replaces the settings and raises the event, even when the new settings equal
            // the old ones.
            this.Settings = settings;
            log.Debug("Updated settings of {0}.", Name);
            OnPropertyChanged(SettingsPropertyName);
        }

        private void ReadMetaFiles(ISdkConnection connection)
        {
            // The icon path uses the key, so "Rf" gives "/icons/Rf.png", and the bytes are decoded
            // as a bitmap.
            var stream = new MemoryStream(connection.ReadFile(string.Format(
                VirtualFilesConstants.IconsFileName, Key)));
            Icon = new Bitmap(stream);
        }

        private void ReadPanelLayout(ISdkConnection connection)
        {
            var translator = new PanelLayoutTranslator();

            var fileName = string.Format(VirtualFilesConstants.PanelLayoutAllVirtualFileName, Key);
            PanelLayout = translator.ReadBytes(connection.ReadFile(fileName));
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            // Returns Name, so lists of sensors display their names.
            return Name;
        }
    }
}
