/*
 * Decodes the identity response, 37 bytes in all: one skipped byte, a 32-bit serial number and a
 * 32-byte device name.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Files;

namespace R1Sdk.Commands
{
    internal class GetIdentityParameters : ICommandParameters
    {
        public uint SerialNumber { get; private set; }
        
        public string DeviceName { get; private set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            reader.ReadByte();
            SerialNumber = reader.ReadUInt32();
            // The name has a fixed width of 32 bytes and is decoded with FileManager.TextEncoding,
            // the encoding SetDeviceNameParameters writes with.
            DeviceName = reader.ReadString(32, FileManager.TextEncoding);
        }
        
        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
