/*
 * Holds one 32-bit time value and writes it as a 4-byte payload.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    internal class ProductFinalizationParameters : ICommandParameters
    {
        /// <summary>
        /// The property is read-only, so the value set at construction is the one that is sent.
        /// </summary>
        public uint Time { get; }

        public ProductFinalizationParameters(uint time)
        {
            Time = time;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(Time);
        }
    }
}
