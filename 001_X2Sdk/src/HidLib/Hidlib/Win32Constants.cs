namespace Hidlib
{
    /// <summary>
    /// Window message and device-change codes used by the HID device manager.
    /// </summary>
    internal static class Win32Constants
    {
        internal const int WM_DEVICECHANGE = 0x0219;
        internal const int DBT_DEVICEARRIVAL = 0x8000;
        internal const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        internal const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        internal const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        internal const int DIGCF_PRESENT = 2;
        internal const int DIGCF_DEVICEINTERFACE = 0x10;
    }
}
