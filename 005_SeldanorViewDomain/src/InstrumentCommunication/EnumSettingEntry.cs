/*
 * One named choice of an EnumSetting, adding nothing to KeyAndName.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class EnumSettingEntry : KeyAndName
    {
        public EnumSettingEntry()
        {
        }
    }
}
