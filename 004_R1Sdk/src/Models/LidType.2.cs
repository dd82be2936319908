namespace R1Sdk.Models
{
    /// <summary>
    /// Other is 100, not the next number in order.
    /// </summary>
    public enum LidType
    {
        NoLid   = 0,
        HStar10 = 1,
        AirKerma = 2,
        Other = 100
    }
}
