/*
 * Provides placeholder types for commands that carry no payload.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    /// <summary>
    /// ToString yields empty text, so an instance prints as nothing.
    /// </summary>
    internal class Empty
    {
        public override string ToString()
        {
            return String.Empty;
        }
    }
    
    internal class EmptyParameters : ICommandParameters
    {
        public Object NA { get; }

        /// <summary>
        /// Reads and writes no bytes, so the payload of such a command has zero length.
        /// </summary>
        public void Deserialize(EndianBinaryReader reader)
        {
        }

        public void Serialize(EndianBinaryWriter writer)
        {
        }
    }
}
