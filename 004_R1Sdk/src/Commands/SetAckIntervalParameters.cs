/*
 * Holds one 16-bit interval and writes it as a 2-byte payload.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    internal class SetAckIntervalParameters : ICommandParameters
    {
        /// <summary>
        /// This class does not set the unit. The ushort limits the value to 0 through 65535.
        /// </summary>
        public ushort Interval { get; set; }

        public SetAckIntervalParameters(ushort interval)
        {
            Interval = interval;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
        
        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(Interval);
        }
    }
}
