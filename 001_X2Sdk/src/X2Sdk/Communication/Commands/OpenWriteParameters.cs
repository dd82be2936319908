/*
 * Outbound payload that opens a file for writing, made of its name and its total length;
 * deserialization is unsupported.
 */
using System;
using System.Text;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class OpenWriteParameters : ICommandParameters
    {
        public string FileName { get; set; }
        public uint FileLength { get; set; }
        public OpenWriteParameters(string fileName, uint fileLength)
        {
            FileName = fileName;
            FileLength = fileLength;
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // This method writes no length or terminator for the name, so the 4-byte length always
            // comes last; e.g. "a.bin" gives 5 name bytes followed by 4 length bytes.
            var fileNameBytes = Encoding.UTF8.GetBytes(FileName);
            writer.Write(fileNameBytes);
            writer.Write(FileLength);
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
    }
}
