using System.Windows;

namespace Seldanor.View.GUI.Utilities
{
    /// <summary>
    /// Attached property that hands a view model's DialogResult on to its window, so the view
    /// model can end a dialog opened with ShowDialog (CustomExportFormatWindow, MeasurementBrowser).
    /// </summary>
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }

        public static bool? GetDialogResult(Window target)
        {
            return (bool?)target.GetValue(DialogResultProperty);
        }

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting Window.DialogResult closes a modal window.
            if (d is Window window && e.NewValue is bool result && window.IsLoaded)
            {
                window.DialogResult = result;
            }
        }
    }
}
