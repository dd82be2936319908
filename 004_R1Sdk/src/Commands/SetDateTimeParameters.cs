/*
 * Sends a date and time after DateTimeHelper converts it to a 32-bit number.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Helpers;

namespace R1Sdk.Commands
{
    internal class SetDateTimeParameters : ICommandParameters
    {
        public DateTime DateTime { get; set; }
        
        public SetDateTimeParameters(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // The DateTime is passed to the helper as it is. No time-zone or kind conversion
            // happens in this class.
            writer.Write(DateTimeHelper.DateTimeToUInt32(DateTime));
        }
    }
}
