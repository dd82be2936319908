/*
 * Declares the protocol-mode enum and the contract for a link device: connection state, input and
 * output packet sizes, vendor and product ids, an address, byte-array Read and Write, and
 * Disconnect.
 */
using System;

namespace HidLib
{
    enum CommunicationProtocolMode
    {
        Standard,
        Pdm2,
        RadioModule
    };

    interface ILinkDevice
    {
        bool Connected { get; }
        Int16 InputPacketSize { get; }
        Int16 OutputPacketSize { get; }
        UInt16 VendorId { get; }
        UInt16 ProductId { get; }
        Byte[] Read();
        Boolean Write(Byte[] data);
        void Disconnect();
        string Address { get; }
    }
}
