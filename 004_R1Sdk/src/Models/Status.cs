/*
 * A get-only wrapper around a single LidType given at construction.
 */
namespace R1Sdk.Models
{
    public class Status
    {
        public LidType LidType { get; }

        public Status(LidType lidType)
        {
            this.LidType = lidType;
        }
    }
}
