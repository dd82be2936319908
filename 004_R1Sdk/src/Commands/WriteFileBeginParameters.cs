/*
 * Builds the 6-byte payload that opens a file write: a 16-bit file id followed by a 32-bit length.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    internal class WriteFileBeginParameters : ICommandParameters
    {
        /// <summary>
        /// The id has the same 16-bit width used in WriteFileDataParameters and
        /// WriteFileEndParameters, which each carry the id again.
        /// </summary>
        public ushort FileId { get; set; }
        public uint Length { get; set; }

        public WriteFileBeginParameters(ushort fileId, uint length)
        {
            FileId = fileId;
            Length = length;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
        
        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(FileId);
            writer.Write(Length);
        }
    }
}
