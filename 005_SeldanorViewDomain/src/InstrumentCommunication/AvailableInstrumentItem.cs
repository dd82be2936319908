namespace Seldanor.View.Domain.InstrumentCommunication
{
    /// <summary>
    /// An instrument that can be picked for connecting. Two items are equal when name and
    /// connection type are, so lists of them can be compared by value.
    /// </summary>
    public class AvailableInstrumentItem
    {
        public string Name { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as AvailableInstrumentItem;
            return other != null && other.Name == Name && other.ConnectionType == ConnectionType;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ ConnectionType.GetHashCode();
        }
    }
}
