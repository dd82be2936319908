// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net.Personal): only the members
// HidLib.Bth calls, written for a machine with no Bluetooth radio.
namespace InTheHand.Net.Bluetooth
{
    public sealed class BluetoothRadio
    {
        private BluetoothRadio()
        {
        }

        /// <summary>
        /// This machine has no Bluetooth radio: the list is empty.
        /// </summary>
        public static BluetoothRadio[] GetAllRadios()
        {
            return new BluetoothRadio[0];
        }
    }
}
