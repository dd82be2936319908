/*
 * Holds a serial number and writes it as a uint, forming the entire payload of the SetSerialNumber
 * command.
 */
using System;
using R1Sdk.Communication.Files;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    class SerialNumberParameters : ICommandParameters
    {
        public uint SerialNumber { get; set; }

        public SerialNumberParameters(uint serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(SerialNumber);
        }
    }
}
