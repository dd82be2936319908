namespace Seldanor.View.GUI.ViewModels
{
    using Seldanor.View.Domain.Utilities;
    using Seldanor.View.GUI.OnLine;
    using Seldanor.View.GUI.Utilities;
    using Seldanor.View.Language;
    using System;
    using System.IO;
    using System.Windows.Input;

    /// <summary>
    /// One available update, as the UpgradeWindow shows it. The UpdateCommand of the subclass
    /// downloads it in the background (DoWork) into a temporary folder, while a progress window
    /// shows the progress the work reports and can cancel it; a failed or cancelled download is
    /// removed again.
    /// </summary>
    public abstract class UpdateNotificationMetaDataViewModel : ThreadHandler
    {
        protected UpdateNotificationMetaDataViewModel(
            string applicationName,
            int interfaceGeneration,
            string version,
            string imagePath,
            string marketVersion,
            MainWindowViewModel mainWindowViewModel,
            X2OnlineCommunication x2OnlineCommunication,
            OnLineUpdater onLineUpdater)
        {
            ApplicationName = applicationName;
            InterfaceGeneration = interfaceGeneration;
            Version = version;
            ImagePath = imagePath;
            MarketVersion = marketVersion;
            MainWindowViewModel = mainWindowViewModel;
            X2OnlineCommunication = x2OnlineCommunication;
            OnLineUpdater = onLineUpdater;

            ProgressChanged += ProgressManager.SetProgress;
            TaskCompleted += DownloadCompleted;
            ErrorOccurred += DownloadFailed;
        }

        public string ApplicationName { get; }

        public string Version { get; }

        /// <summary>
        /// Relative to the UpgradeWindow's XAML, which resolves it.
        /// </summary>
        public string ImagePath { get; }

        public string MarketVersion { get; }

        public ICommand UpdateCommand { get; protected set; }

        protected int InterfaceGeneration { get; }

        /// <summary>
        /// The service knows each software by the name it is offered under.
        /// </summary>
        protected string SoftwareId => ApplicationName;

        protected MainWindowViewModel MainWindowViewModel { get; }

        protected X2OnlineCommunication X2OnlineCommunication { get; }

        protected OnLineUpdater OnLineUpdater { get; }

        /// <summary>
        /// One folder per kind of update under the user's temporary folder; file names are
        /// appended to it with their leading slash.
        /// </summary>
        protected string MyDirectoryName => Path.Combine(Path.GetTempPath(), GetType().Name);

        protected string MyZipFileName => "/update.zip";

        /// <summary>
        /// As ThreadHandler.DoWork; the Cancel button of the progress window cancels the work
        /// until it ends.
        /// </summary>
        protected new void DoWork(Action asynchronousWork, Action synchronousWorkAfterWorkerComplete)
        {
            ProgressManager.Cancelled += ProgressManagerCancelled;
            base.DoWork(asynchronousWork, synchronousWorkAfterWorkerComplete);
        }

        /// <summary>
        /// Starts from an empty folder, so an earlier download cannot stop the zip's extraction.
        /// </summary>
        protected void CreateTemporaryStorageFolder()
        {
            DeleteOldDownload();
            Directory.CreateDirectory(MyDirectoryName);
        }

        protected void DeleteOldDownload()
        {
            if (Directory.Exists(MyDirectoryName))
            {
                Directory.Delete(MyDirectoryName, true);
            }
        }

        private void ProgressManagerCancelled(object sender, EventArgs e)
        {
            Cancel();
        }

        private void DownloadCompleted()
        {
            ProgressManager.Cancelled -= ProgressManagerCancelled;
            ProgressManager.Close();
        }

        private void DownloadFailed(Exception exception, string message)
        {
            ProgressManager.Cancelled -= ProgressManagerCancelled;
            ProgressManager.Close();
            DeleteOldDownload();

            // A cancelled download ends in an error too (it has no data to write); only a real
            // failure is reported.
            if (BackgroundWorker.CancellationPending)
            {
                return;
            }

            RsVLogger.Log(message, exception);
            DialogManager.ShowCustomMessageBox(message, Strings.Error_Title);
        }
    }
}
