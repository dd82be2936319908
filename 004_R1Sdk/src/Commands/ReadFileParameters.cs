/*
 * Encodes a file-read request by writing the ushort FileId, then the uint Arg1 and Arg2, in that
 * order. Both args default to zero, matching R1Commands.ReadFile and ReadFileCommand.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    class ReadFileParameters : ICommandParameters
    {
        public ushort FileId { get; set; }

        public uint Arg1 { get; set; }

        public uint Arg2 { get; set; }

        public ReadFileParameters(ushort fileId, uint arg1 = 0, uint arg2 = 0)
        {
            FileId = fileId;
            Arg1 = arg1;
            Arg2 = arg2;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(FileId);
            writer.Write(Arg1);
            writer.Write(Arg2);
        }
    }
}
