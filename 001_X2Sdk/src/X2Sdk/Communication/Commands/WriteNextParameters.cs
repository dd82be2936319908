/*
 * Outbound chunk of the write-next command, with the byte array written as is; FileWriter sizes
 * each chunk to one output packet. Deserialize throws.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class WriteNextParameters : ICommandParameters
    {
        public byte[] FileData { get; set; }

        public WriteNextParameters(byte[] fileData)
        {
            FileData = fileData;
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(FileData);
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
    }
}
