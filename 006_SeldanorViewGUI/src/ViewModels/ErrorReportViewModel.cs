/*
 * Builds a feedback email to a support address taken from the app settings, attaches the crash log
 * and the .zip files found in the user storage folder, opens it in an Outlook window through
 * MailAPI, then deletes those .zip files. SendCommand runs SendCrashLogReport, which must create
 * the MailAPI before any attachment is added, because AttachFileFromUserPath writes into the
 * mailApi field. The message body comes from the Name, Company, Phone, Country and Description
 * properties.
 */
using Seldanor.View.GUI.Utilities;
using Seldanor.View.Language;
using System;
using Seldanor.View.Domain.Utilities;
using System.Windows.Input;
using System.IO;
using System.Configuration;
using System.Windows;

namespace Seldanor.View.GUI.ViewModels
{
    public class ErrorReportViewModel
    {
        private const string subject = "SelvoDor View Feedback";
        private string messageBody;
        private MailAPI mailApi;

        #region Properties
        public string Name { get; set; }

        public string Company { get; set; }

        public string Phone { get; set; }

        public string Country { get; set; }

        public string Description { get; set; }

        public string GdprText
        {
            get => string.Format(Strings.ErrorReport_GdprInfo, Strings.Button_Send);
        }

        #endregion Properties

        #region Commands

        public ICommand SendCommand { get; set; }

        #endregion Commands

        #region Fields

        private readonly string rsViewCrashLogs = RsVLogger.RsVewvrLog;

        #endregion Fields

        public ErrorReportViewModel()
        {
            SendCommand = new RelayCommand(SendCrashLogReport);
        }

        private void SendCrashLogReport(object obj)
        {
            SetupCustomerSupportMailApi();
            AttachFileFromUserPath(rsViewCrashLogs);
            foreach (var logFIle in GetInstrumentLogsFiles())
            {
                // Directory.GetFiles returns full paths; only the file name is passed on, and
                // AttachFileFromUserPath joins it with the same storage path, so it resolves to
                // the same file.
                AttachFileFromUserPath(Path.GetFileName(logFIle));
            }
            messageBody = CreateMessageBody();
            mailApi.SendMailPopup(subject, messageBody);
            // The folder is listed again here, so every .zip file present at this point is
            // deleted, including any that were skipped as empty.
            RemoveBaseunitLogFiles();
        }
        private static string[] GetInstrumentLogsFiles()
        {
            return Directory.GetFiles(AssemblyInfoRetriever.GetUserStoragePath(), "*.zip");
        }

        private void SetupCustomerSupportMailApi()
        {
            var mailAddress = ConfigurationManager.AppSettings["supportMailAddress"];
            // A new MailAPI is made for each send, so recipients and attachments from an earlier
            // send do not carry over.
            mailApi = new MailAPI();

            mailApi.AddRecipient(mailAddress);
        }

        private void AttachFileFromUserPath(string fileName)
        {
            var userStoragePath = AssemblyInfoRetriever.GetUserStoragePath();
            var fileFullPath = Path.Combine(userStoragePath, fileName);

            // Files that do not exist or have a length of 0 are skipped without any message.
            if (!IsValidFile(fileFullPath)) 
            {
                return;
            }

            mailApi.AddAttachment(fileFullPath);
        }

        private static bool IsValidFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            var fileInfo = new FileInfo(filePath);
            return fileInfo.Length > 0;
        }

        private string CreateMessageBody()
        {
            // Each field goes on its own line; a null property shows up as empty text after its
            // label.
            return "Name: " + Name + Environment.NewLine +
                   "Company: " + Company + Environment.NewLine +
                   "Phone: " + Phone + Environment.NewLine +
                   "Country: " + Country + Environment.NewLine +
                   "Description: " + Description + Environment.NewLine;
        }

        private static void RemoveBaseunitLogFiles()
        {
            foreach (var logFIle in GetInstrumentLogsFiles())
            {
                File.Delete(logFIle);
            }
        }
    }
}
