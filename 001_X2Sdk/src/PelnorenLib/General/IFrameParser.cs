/*
 * Contract that turns one raw frame's bytes into a Message.
 */
namespace PelnorenLib.General
{
    interface IFrameParser
    {
        Message ParseFrame(byte[] frameData);
    }
}
