/*
 * Decodes the firmware info response, 43 bytes in all: one skipped byte, five 16-bit version
 * numbers and a 32-byte name.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Files;

namespace R1Sdk.Commands
{
    internal class GetFirmwareInfoParameters : ICommandParameters
    {
        public UInt16 ProtocolVersionMajor { get; private set; }
        public UInt16 ProtocolVersionMinor { get; private set; }
        
        public UInt16 FirmwareVersionMajor { get; private set; }
        public UInt16 FirmwareVersionMinor { get; private set; }
        public UInt16 FirmwareVersionBuild { get; private set; }
        public String FirmwareName { get; private set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            // The first byte is read but not kept, so the version fields start at offset 1.
            reader.ReadByte();
            ProtocolVersionMajor = reader.ReadUInt16();
            ProtocolVersionMinor = reader.ReadUInt16();
            FirmwareVersionMajor = reader.ReadUInt16();
            FirmwareVersionMinor = reader.ReadUInt16();
            FirmwareVersionBuild = reader.ReadUInt16();
            // The name is read as a fixed 32-byte field in FileManager.TextEncoding, the same
            // encoding the identity and device-name commands use for names.
            FirmwareName = reader.ReadString(32, FileManager.TextEncoding);
        }
        
        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
