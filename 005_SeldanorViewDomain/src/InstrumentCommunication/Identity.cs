/*
 * An identity record made of a name, an article number, a serial number and a unique id, all fixed
 * at construction and read through properties. GetIdentityFrom says whether an identity is read
 * from a file or from the connected base unit.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class Identity
    {
        private readonly string name;
        private readonly string articleNumber;
        private readonly string serialNumber;
        private readonly string uniqueId;

        public Identity()
        {
            // The default identity uses empty strings rather than nulls.
            name = string.Empty;
            articleNumber = string.Empty;
            serialNumber = string.Empty;
            uniqueId = string.Empty;
        }

        public Identity(string name, string articleNumber, string serialNumber, string uniqueId)
        {
            // Arguments are stored as given, so null values pass through unchanged.
            this.name = name;
            this.articleNumber = articleNumber;
            this.serialNumber = serialNumber;
            this.uniqueId = uniqueId;
        }

        public string Name => name;
        public string ArticleNumber => articleNumber;
        public string SerialNumber => serialNumber;
        public string UniqueId => uniqueId;
    }

    public enum GetIdentityFrom
    {
        File, 
        BaseUnit // Online
    }
}
