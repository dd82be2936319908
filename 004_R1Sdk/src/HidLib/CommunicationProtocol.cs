/*
 * Link protocol modes, and the contract for a packet device. That contract covers connection
 * state, vendor and product ids, input and output packet sizes, byte-array reads, and writes that
 * return bool.
 */
namespace HidLib
{
    enum CommunicationProtocolMode
    {
        Standard,
        Pdm2,
        RadioModule
    }

    interface ILinkDevice
    {
        bool Connected { get; }
        short InputPacketSize { get; }
        short OutputPacketSize { get; }
        ushort VendorId { get; }
        ushort ProductId { get; }

        byte[] Read();
        bool Write(byte[] data);
        void Disconnect();
        string Address { get; }
    }
}
