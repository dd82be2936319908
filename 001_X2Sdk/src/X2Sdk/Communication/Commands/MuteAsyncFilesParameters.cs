/*
 * Outbound payload for muting async files: the flag is sent as a single byte, 1 for true and 0 for
 * false; Deserialize throws NotImplementedException.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class MuteAsyncFilesParameters : ICommandParameters
    {
        public Boolean Mute { get; set; }

        public MuteAsyncFilesParameters(Boolean mute)
        {
            Mute = mute;
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write( (Byte)( Mute ? 1 : 0 ) );
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
    }
}
