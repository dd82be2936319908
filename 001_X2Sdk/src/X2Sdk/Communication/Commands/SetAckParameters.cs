/*
 * Outbound payload carrying one unsigned 16-bit ack interval. The interval is given directly or
 * taken from the numeric value of a PelnorenMessageClass; deserialization throws.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class SetAckParameters : ICommandParameters
    {
        public UInt16 AckInterval { get; set; }

        public SetAckParameters(UInt16 ackInterval)
        {
            AckInterval = ackInterval;
        }

        public SetAckParameters(PelnorenMessageClass messageClasses)
            : this((UInt16)messageClasses)
        {
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(AckInterval);
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
    }
}
