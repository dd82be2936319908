namespace R1Sdk.Enums
{
    /// <summary>
    /// Kinds of device this SDK talks to.
    /// </summary>
    public enum DeviceType
    {
        R1
    }
}
