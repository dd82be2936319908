/*
 * Outbound payload holding one signed access-mode byte (-128 to 127), written as given;
 * Deserialize throws NotImplementedException.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class SetAccessModeParameters : ICommandParameters
    {
        public SByte Mode { get; set; }

        public SetAccessModeParameters(SByte mode)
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
