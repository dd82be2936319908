/*
 * Lists the three connection states: disconnected, connecting and connected.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public enum InstrumentStates
    {
        Disconnected,
        Connecting,
        Connected
    }
}
