/*
 * Turns the raw bytes of one received frame into a Message.
 */
namespace PelnorenLib.General
{
    interface IFrameParser
    {
        Message ParseFrame(byte[] frameData);
    }
}
