using System;
using System.Windows;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.Language;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for ErrorReport.xaml: the user's contact details and a description,
    /// mailed with the logs through the view model's SendCommand.
    /// </summary>
    public partial class ErrorReport : Window
    {
        public ErrorReport(Window owner)
        {
            InitializeComponent();
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            Owner = owner;
            // The GDPR text names the Send button by this caption.
            _sendButton.Content = Strings.Button_Send;
            _cancelButton.Content = Strings.Button_Cancel;
        }

        private void SendButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Sending starts Outlook; when it is missing or fails, the report stays open and the
            // error is shown instead of reaching the unhandled-exception handler, which would
            // shut the program down.
            try
            {
                ((ErrorReportViewModel)DataContext).SendCommand.Execute(null);
            }
            catch (Exception ex)
            {
                RsVLogger.Log("Error report could not be handed to Outlook", ex);
                DialogManager.ShowCustomMessageBox(ex.Message, Strings.Error_Title);
                return;
            }
            DialogResult = true;
        }
    }
}
