/*
 * Adds an on/off State and one name for each state to SensorAction, fixed at construction. The
 * constructor passes the shared values to the base, so Name remains set alongside OnName and
 * OffName.
 */
using System.Windows.Media.Imaging;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    /// <summary>
    /// Toggles between a OnName and an OffName based on State
    /// </summary>
    public class ToggleSensorAction : SensorAction
    {
        public string OnName { get; }

        public string OffName { get; }

        public bool State { get; }

        public ToggleSensorAction(string sensorKey, string key, string name, BitmapImage image, bool available, string onName, string offName, bool state)
            : base(sensorKey, key, name, image, available)
        {
            OnName = onName;
            OffName = offName;
            State = state;
        }
    }
}
