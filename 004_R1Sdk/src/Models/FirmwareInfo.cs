/*
 * Holds protocol and firmware version numbers, plus dotted version strings that the constructor
 * builds once, and the firmware name. All properties are get-only, so the strings cannot drift
 * from the numbers.
 */
namespace R1Sdk.Models
{
    public class FirmwareInfo
    {
        public ushort ProtocolVersionMajor { get; }
        public ushort ProtocolVersionMinor { get; }
        public string ProtocolVersion { get; }

        public ushort FirmwareVersionMajor { get; }
        public ushort FirmwareVersionMinor { get; }
        public ushort FirmwareVersionBuild { get; }
        public string FirmwareVersion { get; }

        public string FirmwareName { get; }

        public FirmwareInfo(ushort protocolVersionMajor, ushort protocolVersionMinor, ushort firmwareVersionMajor, ushort firmwareVersionMinor, ushort firmwareVersionBuild, string firmwareName)
        {
            this.ProtocolVersionMajor = protocolVersionMajor;
            this.ProtocolVersionMinor = protocolVersionMinor;
            // Example: major 2 and minor 10 give "2.10". The parts are unpadded decimals, so
            // string order does not match version order.
            this.ProtocolVersion = $"{protocolVersionMajor}.{protocolVersionMinor}" ;

            this.FirmwareVersionMajor = firmwareVersionMajor;
            this.FirmwareVersionMinor = firmwareVersionMinor;
            this.FirmwareVersionBuild = firmwareVersionBuild;
            // Example: major 1, minor 4 and build 27 give "1.4.27".
            this.FirmwareVersion = $"{firmwareVersionMajor}.{firmwareVersionMinor}.{firmwareVersionBuild}";

            this.FirmwareName = firmwareName;
        }
    }
}
