/*
 * Builds the payload for one block of file data: a 16-bit file id, a 32-bit index, then the data
 * bytes.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    internal class WriteFileDataParameters : ICommandParameters
    {
        public ushort FileId { get; set; }
        public uint Index { get; set; }
        public byte[] Data { get; set; }

        public WriteFileDataParameters(ushort fileId, uint index, byte[] data)
        {
            FileId = fileId;
            Index = index;
            Data = data;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
        
        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(FileId);
            writer.Write(Index);
            // The block is handed to the writer as given. This class adds nothing after the 6-byte
            // prefix.
            writer.Write(Data);
        }
    }
}
