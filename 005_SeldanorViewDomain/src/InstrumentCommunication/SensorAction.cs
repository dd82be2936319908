/*
 * An action offered for a sensor, given by the sensor key and its own key, with a display name, an
 * image and an availability flag, all fixed at construction. The constants are the known action
 * key strings, and Available tells callers whether the action can be triggered at the moment.
 */
using System.Windows.Media.Imaging;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class SensorAction
    {
        public const string KeyStore = "Store";
        public const string KeyActivation = "Activation";
        public const string KeyStartStop = "StartStop";
        public const string KeyZeroAdjust = "ZeroAdjust";
        public const string KeyZeroReset = "ZeroReset";

        public string SensorKey { get; }

        public string Key { get; }

        public string Name { get; }

        public BitmapImage Image { get; }
        /// <summary>
        /// Gets a value indicating whether [available]. The action is possible to trigger when
        /// <code>Available</code> is true
        /// </summary>
        public bool Available { get; }

        public SensorAction(string sensorKey, string key, string name, BitmapImage image, bool available)
        {
            SensorKey = sensorKey;
            Key = key;
            Name = name;
            Image = image;
            Available = available;
        }
    }
}
