namespace Seldanor.View.Domain.InstrumentCommunication
{
    /// <summary>
    /// An on/off setting.
    /// </summary>
    public class BooleanSetting : KeyAndName
    {
        public bool Value { get; set; }
    }
}
