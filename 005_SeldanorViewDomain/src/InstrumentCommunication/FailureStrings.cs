/*
 * Turns a Failure code into a localized message from the Strings resources for display to the
 * user. Several codes share one text, and any code not listed gets a generic unknown-error
 * message.
 */
using Seldanor.View.Language;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public static class FailureStrings
    {
        public static string GetString(Failure failure)
        {
            switch(failure)
            {
                case Failure.ScanningProcessTimedout:
                    return Strings.Bluetooth_Error_Scanning_Timedout;
                // Shows the same text as BaseUnitConnectedOtherPcBth, so the user cannot tell the
                // two codes apart.
                case Failure.BluetoothErrorAlreadyConnected:
                    return Strings.Bluetooth_Error_BaseUnit_Connected_Other_PC_By_BTH;
                case Failure.BluetoothTooManyConnections:
                    return Strings.Bluetooth_Error_Too_Many_Connections;
                case Failure.BaseUnitNotCompatibleWithRsView:
                    return Strings.X2Controller_OnInitCompleted_Base_unit_not_compatible_with_X2_View;
                case Failure.BaseUnitConnectedOtherPcBth:
                    return Strings.Bluetooth_Error_BaseUnit_Connected_Other_PC_By_BTH;
                case Failure.BaseUnitConnectedOtherPcUsb:
                    return Strings.Bluetooth_Error_BaseUnit_Connected_Other_PC_By_USB;
                case Failure.BaseUnitDistantOrAdapterNotAttached:
                    return Strings.Bluetooth_Error_BaseUnit_Distant_Or_Adapter_Not_Attached;
                case Failure.BluetoothErrorConnectionFailedUnknownReason:
                    return Strings.Bluetooth_Error_Connection_Failed_Unknown_Reason;
                case Failure.ConnectionFailUnknownReason:
                    return Strings.X2Controller_base_unit_connect_fail;
                // A background exception is shown as a lost connection, with the same text as
                // ConnectionLost.
                case Failure.BackgroundException:
                    return Strings.Error_ConnectionLost;
                case Failure.ConnectionLost:
                    return Strings.Error_ConnectionLost;
                case Failure.EthernetUnreachable:
                    return Strings.Ethernet_Error_BaseUnit_NoFound;
                case Failure.EthernetNotCompatible:
                    return Strings.Ethernet_Error_Not_Compatible;
                case Failure.SessionAlreadyConnected:
                    return Strings.Error_SessionAlreadyConnected;
                // Any Failure value without its own case above, for example one added to the enum
                // later, shows this generic text.
                default:
                    return Strings.Error_UnknownErrorOccurred;
            }
        }
    }
}
