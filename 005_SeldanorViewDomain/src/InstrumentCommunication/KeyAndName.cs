/*
 * A key paired with a display name, used as the base for setting types and their entries.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class KeyAndName
    {
        public string Key { get; set; }

        public string Name { get; set; }
    }
}
