/*
 * Declares the result values of custom dialogs and the choices offered by a zero adjustment
 * prompt.
 */
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.Views;
using Seldanor.View.Language;

namespace Seldanor.View.GUI.Dialogs
{
    public enum CustomDialogResult
    {
        Yes, No, Ok, Cancel, Retry, Abort,
    }

    internal enum ZeroAdjustSelection
    {
        None,
        ZeroAdjust,
        ZeroReset,
        Cancel,
    }
}
