/*
 * Inbound header of an async file, carrying its name and length; serializing throws
 * NotImplementedException.
 */
using System;
using System.Text;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class AsyncStartOfFileParameters : ICommandParameters
    {
        public string FileName { get; set; }

        public uint FileLength { get; set; }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            // The name fills everything except the last 4 bytes, which hold the length; e.g. 10
            // bytes left gives a 6-byte name. With 4 or fewer left, both properties keep their
            // defaults.
            var fileNameLength = reader.Length - reader.Position - 4;

            if (fileNameLength <= 0)
                return;

            var fileNameBytes = reader.ReadBytes((int)fileNameLength);
            this.FileName = Encoding.UTF8.GetString(fileNameBytes);
            this.FileLength = reader.ReadUInt32();
        }
    }
}
