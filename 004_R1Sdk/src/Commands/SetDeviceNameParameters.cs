/*
 * Sends a new device name encoded with FileManager.TextEncoding, the same encoding
 * GetIdentityParameters uses to read the name.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Files;

namespace R1Sdk.Commands
{
    internal class SetDeviceNameParameters : ICommandParameters
    {
        public string DeviceName { get; set; }
        
        public SetDeviceNameParameters(string deviceName)
        {
            DeviceName = deviceName;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // The writer decides how the string's length is framed. Nothing here pads or trims the
            // name to the 32 bytes that GetIdentityParameters reads.
            writer.Write(DeviceName, FileManager.TextEncoding);
        }
    }
}
