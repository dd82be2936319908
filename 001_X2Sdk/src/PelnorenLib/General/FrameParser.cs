/*
 * Converts between raw frame bytes and Message objects: ParseFrame checks the announced length
 * before copying the payload, and BuildFrame writes the six-byte header in front of a payload
 * without adding padding.
 */
using System;
using System.IO;

namespace PelnorenLib.General
{
    /// <summary>
    /// Reads and builds the frame layout described in MessageSocket.
    /// </summary>
    internal class FrameParser : IFrameParser
    {
        internal const int HeaderLength = 6;
        internal const byte MessageFrame = 0;
        internal const byte TextFrame = 1;

        /// <summary>
        /// frameData starts at the header (the report ID byte already dropped); trailing padding is
        /// ignored.
        /// </summary>
        public Message ParseFrame(byte[] frameData)
        {
            var length = GetPayloadLength(frameData);
            var payload = new byte[length];
            Array.Copy(frameData, HeaderLength, payload, 0, length);
            // Shift binds tighter than |, so bytes 0x34 0x12 give key 0x1234; the sequence byte
            // becomes the message status.
            return new Message((ushort)(frameData[0] | frameData[1] << 8), payload, GetSequence(frameData));
        }

        internal static byte GetFrameType(byte[] frameData)
        {
            return frameData[4];
        }

        internal static byte GetSequence(byte[] frameData)
        {
            return frameData[5];
        }

        internal static int GetPayloadLength(byte[] frameData)
        {
            // A frame that cannot hold the header throws before any byte is read.
            if (frameData == null || frameData.Length < HeaderLength)
            {
                throw new InvalidDataException("Frame shorter than its header.");
            }

            var length = frameData[2] | frameData[3] << 8;
            // Length is little-endian: bytes 0x3A 0x00 announce 58, which fits a 64-byte frame (58
            // payload bytes after the header) while 59 would throw.
            if (length > frameData.Length - HeaderLength)
            {
                throw new InvalidDataException($"Frame announces {length} payload bytes but holds {frameData.Length - HeaderLength}.");
            }
            return length;
        }

        internal static byte[] BuildFrame(ushort key, byte frameType, byte sequence, byte[] payload)
        {
            var frame = new byte[HeaderLength + payload.Length];
            // Key and length are stored low byte first, matching what ParseFrame and
            // GetPayloadLength read back.
            frame[0] = (byte)key;
            frame[1] = (byte)(key >> 8);
            frame[2] = (byte)payload.Length;
            frame[3] = (byte)(payload.Length >> 8);
            frame[4] = frameType;
            frame[5] = sequence;
            payload.CopyTo(frame, HeaderLength);
            return frame;
        }
    }
}
