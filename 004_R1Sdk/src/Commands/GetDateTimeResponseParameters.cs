/*
 * Reads a date-time response as one reserved byte followed by a 32-bit value, in that order.
 * Writing is not supported.
 */
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System;

namespace R1Sdk.Commands
{
    internal class GetDateTimeResponseParameters : ICommandParameters
    {
        public byte Reserved { get; set; }
        /// <summary>
        /// Holds the raw 32-bit value as read; no conversion to System.DateTime happens here.
        /// </summary>
        public uint DateTime { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            this.Reserved = reader.ReadByte();
            this.DateTime = reader.ReadUInt32();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotSupportedException();
        }
    }
}
