/*
 * Writes report flags as a single uint, so combined flags travel as one bitmask. For example,
 * Diode | Bar is 1 | 8 = 9.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    class ReportFlagsParameters : ICommandParameters
    {
        public ReportFlags ReportFlags { get; set; }

        public ReportFlagsParameters(ReportFlags reportFlags)
        {
            ReportFlags = reportFlags;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write((uint)ReportFlags);
        }
    }
}
