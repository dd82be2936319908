/*
 * Outbound payload for the probe-mode command: a single mode byte, sent exactly as given;
 * Deserialize throws NotImplementedException.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class ProbeModeParameters :ICommandParameters
    {
        public byte Mode{ get; set; }

        public ProbeModeParameters(byte mode)
        {
            Mode = mode;
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(Mode);
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
    }
}
