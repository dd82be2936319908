/*
 * Wraps a byte array supplied by the caller as a command payload and hands it to the writer as it
 * is, with no fields of its own around it.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    internal class CustomParameters : ICommandParameters
    {
        public byte[] Data { get; set; }
        
        public CustomParameters(byte[] data)
        {
            Data = data;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(Data);
        }
    }
}
