/*
 * The five device buttons and the short or long press types.
 */
namespace R1Sdk.Models
{
    public enum ButtonId
    {
        Mid,
        Left,
        Up,
        Down,
        Right
    }

    public enum ButtonPressType
    {
        ShortPress,
        LongPress
    }
}
