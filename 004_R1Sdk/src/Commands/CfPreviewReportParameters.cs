/*
 * Decodes a fixed 56-byte CF preview report in two steps. Deserialize copies the raw fields into
 * private state. CreateReport then turns the unit codes into unit text through a MeasurementInfo
 * and builds the public CfPreviewReport. CfPreviewReport stays null until CreateReport runs, so
 * the two must be called in that order.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Files;
using R1Sdk.Measurements;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class CfPreviewReportParameters : ICommandParameters
    {
        /// <summary>
        /// These raw values are held between Deserialize and CreateReport. Unit fields hold byte
        /// codes, and value fields hold text as it was sent.
        /// </summary>
        private LidType lidType;
        private byte gmCfPercent;
        private byte gmScaledUnit;
        private byte gmUnscaledUnit;
        private string gmScaledValue;
        private string gmUnscaledValue;
        private byte ssCfPercent;
        private byte ssScaledUnit;
        private byte ssUnscaledUnit;
        private string ssScaledValue;
        private string ssUnscaledValue;

        public CfPreviewReport CfPreviewReport { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            lidType = LidTypeHelper.Byte2LidType(reader.ReadByte());
            // The byte after the lid type is read and thrown away so the following fields stay at
            // their offsets.
            reader.ReadByte();
            // The GM block is the percent, the scaled unit code, the unscaled unit code, an 8-byte
            // scaled value and a 16-byte unscaled value, 27 bytes in all. The SS block below
            // repeats this layout, so 1 + 1 + 27 + 27 = 56.
            gmCfPercent = reader.ReadByte();
            gmScaledUnit = reader.ReadByte();
            gmUnscaledUnit = reader.ReadByte();
            gmScaledValue = reader.ReadString(8, FileManager.TextEncoding);
            gmUnscaledValue = reader.ReadString(16, FileManager.TextEncoding);
            ssCfPercent = reader.ReadByte();
            ssScaledUnit = reader.ReadByte();
            ssUnscaledUnit = reader.ReadByte();
            ssScaledValue = reader.ReadString(8, FileManager.TextEncoding);
            ssUnscaledValue = reader.ReadString(16, FileManager.TextEncoding);
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }

        public void CreateReport(MeasurementInfo info)
        {
            // These locals shadow the fields of the same names, so the name with this. is the
            // stored code and the bare name is the resolved unit text.
            string gmScaledUnit = info.GetUnit(this.gmScaledUnit);
            string gmUnscaledUnit = info.GetUnit(this.gmUnscaledUnit);
            string ssScaledUnit = info.GetUnit(this.ssScaledUnit);
            string ssUnscaledUnit = info.GetUnit(this.ssUnscaledUnit);

            MeasurementValue gmScaledMeasurementValue = new MeasurementValue(gmScaledValue, gmScaledUnit);
            MeasurementValue gmUnscaledMeasurementValue = new MeasurementValue(gmUnscaledValue, gmUnscaledUnit);
            MeasurementValue ssScaledMeasurementValue = new MeasurementValue(ssScaledValue, ssScaledUnit);
            MeasurementValue ssUnscaledMeasurementValue = new MeasurementValue(ssUnscaledValue, ssUnscaledUnit);
            // This replaces any earlier report, so calling again with another MeasurementInfo
            // rebuilds it from the same raw data.
            CfPreviewReport = new CfPreviewReport(lidType, gmCfPercent, gmScaledMeasurementValue, gmUnscaledMeasurementValue, ssCfPercent, ssScaledMeasurementValue, ssUnscaledMeasurementValue);
        }
    }
}
