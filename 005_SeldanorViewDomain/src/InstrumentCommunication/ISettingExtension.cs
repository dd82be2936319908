/*
 * Marks a settings object whose changes may need saving, through SaveRequired.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public interface ISettingExtension
    {
        bool SaveRequired { set; get; }
    }
}
