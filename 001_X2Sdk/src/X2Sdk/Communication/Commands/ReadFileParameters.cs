/*
 * Outbound read-file request: the file name's UTF-8 bytes are its only content, so the payload is
 * as long as the encoded name; deserialization is unsupported.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System.Text;

namespace X2Sdk.Communication.Commands
{
    class ReadFileParameters : ICommandParameters
    {
        public string FileName { get; set; }

        public ReadFileParameters(string fileName)
        {
            FileName = fileName;
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            var fileNameBytes = Encoding.UTF8.GetBytes(FileName);
            writer.Write(fileNameBytes);
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
    }
}
