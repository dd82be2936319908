/*
 * Decodes a fixed 58-byte measurement report into flat properties. The wire order differs from the
 * order of the property declarations, so Deserialize is the layout to follow when adding fields.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Files;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class MeasurementReportParameters : ICommandParameters
    {
        public UInt32 MeasurementId { get; set; }
        public UInt32 Time { get; set; }
        public LidType LidType { get; set; }
        public bool SessionStart { get; set; }
        public MeasurementStoreReason StoreReason { get; set; }
        public bool Alarm { get; set; }
        public bool Watchdog { get; set; }
        public bool CfEnabled { get; set; }
        public byte GmCfPercent { get; set; }
        public byte SsCfPercent { get; set; }
        public byte Error { get; set; }
        public byte ValueCount { get; set; }
        public float NtcTemperature { get; set; }
        public UInt32 Duration { get; set; }
        public UInt32 WaveForm { get; set; }
        public float WaveFormSample { get; set; }
        public UInt32 DisplayedIndex { get; set; }
        public UInt32 SessionId { get; set; }
        public UInt32 SessionStartTime { get; set; }
        public UInt32 CfAdjTime { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            MeasurementId = reader.ReadUInt32();
            Time = reader.ReadUInt32();
            // Four flags are packed into this byte, bit 0 to bit 3: session start, alarm, watchdog
            // and CF enabled. For example, 0x05 sets SessionStart and Watchdog. Higher bits are
            // ignored.
            byte flags = reader.ReadByte();
            SessionStart = (flags & (1 << 0)) != 0;
            Alarm = (flags & (1 << 1)) != 0;
            Watchdog = (flags & (1 << 2)) != 0;
            CfEnabled = (flags & (1 << 3)) != 0;
            Error = reader.ReadByte();
            ValueCount = reader.ReadByte();
            LidType = LidTypeHelper.Byte2LidType(reader.ReadByte());
            // The enum cast does not check the byte, so an unknown reason comes through as an
            // undefined value.
            StoreReason = (MeasurementStoreReason)reader.ReadByte();
            // One byte is skipped here so WaveFormSample starts at offset 14.
            reader.ReadByte();
            WaveFormSample = reader.ReadSingle();
            GmCfPercent = reader.ReadByte();
            SsCfPercent = reader.ReadByte();
            CfAdjTime = reader.ReadUInt32();
            // Five 16-bit values (10 bytes) are read and dropped, moving from offset 24 to offset
            // 34, where NtcTemperature starts.
            for (int i = 0; i < 5; i++)
            {
                reader.ReadUInt16();
            }
            NtcTemperature = reader.ReadSingle();
            Duration = reader.ReadUInt32();
            WaveForm = reader.ReadUInt32();
            DisplayedIndex = reader.ReadUInt32();
            SessionId = reader.ReadUInt32();
            // The last field ends at offset 58. Any bytes after it are left unread.
            SessionStartTime = reader.ReadUInt32();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
