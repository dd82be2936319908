namespace Seldanor.View.GUI.ViewModels
{
    using SelvoDor.X2.WebAPI.Models;
    using Seldanor.View.Domain.InstrumentCommunication;
    using Seldanor.View.GUI.OnLine;
    using Seldanor.View.GUI.Utilities;
    using Seldanor.View.Language;
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// New firmware for a connected X2 base unit. Update asks the base unit whether it can take
    /// an update, downloads the firmware zip and has the instrument controller write it to the
    /// base unit. Firmware is written over USB only, so the command is enabled only then.
    /// </summary>
    public sealed class UpdateNotificationX2BaseUnitMetaDataViewModel : UpdateNotificationMetaDataViewModel
    {
        public UpdateNotificationX2BaseUnitMetaDataViewModel(
            string applicationName,
            string version,
            string imagePath,
            string marketVersion,
            MainWindowViewModel mainWindowViewModel,
            X2OnlineCommunication x2OnlineCommunication,
            IInstrumentController instrumentController,
            OnLineUpdater onLineUpdater) :
            base(
                applicationName,
                instrumentController.InstrumentFirmware?.PcInterfaceGeneration ?? 0,
                version,
                imagePath,
                marketVersion,
                mainWindowViewModel,
                x2OnlineCommunication,
                onLineUpdater)
        {
            InstrumentController = instrumentController;
            UpdateCommand = new RelayCommand(UpdateExecute, parameter => InstrumentController.AllowFirmwareUpdate);
        }

        public IInstrumentController InstrumentController { get; }

        private void UpdateExecute(object obj)
        {
            DoWork(
                () =>
                    {
                        // The base unit's check.xml holds either OK or the reason it cannot take
                        // an update now.
                        if (InstrumentController.UpdatePossible()?.Item is UpdateCheckError error)
                        {
                            throw new InvalidOperationException(error.Value);
                        }

                        DownloadSoftwareUpdateResponse response =
                            X2OnlineCommunication.DownloadSoftware(
                                new DownloadSoftwareUpdateRequest
                                    {
                                        InterfaceGeneration = InterfaceGeneration, SoftwareId = SoftwareId, SoftwareVersion = Version
                                    });

                        if (response == null)
                        {
                            throw new CommunicationException(Strings.VmConnections_MetaDataOnUpdateX2BaseUnit_The_download_timed_out_);
                        }

                        CreateTemporaryStorageFolder();

                        // As for the software download: the read runs on its own thread and is
                        // given up when no data arrived for 20 seconds. A failed read is handed
                        // to this worker, which reports it, instead of ending the program.
                        DateTime lastDataReceived = DateTime.Now;
                        byte[] bytes = null;
                        Exception readException = null;
                        Thread worker =
                            new Thread(
                                () =>
                                    {
                                        try
                                        {
                                            bytes = StreamUtilities.ReadToEndWithProgress(response.File, response.FileLength, BackgroundWorker, ref lastDataReceived);
                                        }
                                        catch (Exception exception)
                                        {
                                            readException = exception;
                                        }
                                    }) { IsBackground = true };
                        worker.Start();

                        while (!worker.Join(100))
                        {
                            if (DateTime.Now.Subtract(lastDataReceived).TotalSeconds > 20)
                            {
                                worker.Abort();
                                throw new CommunicationException(Strings.VmConnections_MetaDataOnUpdateX2BaseUnit_The_download_timed_out_);
                            }
                        }

                        if (readException != null)
                        {
                            throw readException;
                        }

                        File.WriteAllBytes(MyDirectoryName + MyZipFileName, bytes);
                    },
                WorkAfterFirmwareDownloadComplete);

            ProgressManager.Show(
                Application.Current.MainWindow,
                Strings.VmConnections_MetaDataOnUpdateX2View_Downloading_X2_View_software_,
                true,
                true,
                true,
                false);
        }

        /// <summary>
        /// The instrument controller writes the zip, as it is, to the base unit on its own worker,
        /// reporting progress; it disposes the file stream itself.
        /// </summary>
        private void WorkAfterFirmwareDownloadComplete()
        {
            InstrumentController.ProgressChanged += ProgressManager.SetProgress;
            InstrumentController.TaskCompleted += FirmwareUpdateCompleted;
            InstrumentController.ErrorOccurred += FirmwareUpdateFailed;

            InstrumentController.UpdateFirmwareVersion(new FileStream(MyDirectoryName + MyZipFileName, FileMode.Open, FileAccess.Read));

            ProgressManager.Show(Application.Current.MainWindow, ApplicationName, true, true);
        }

        private void FirmwareUpdateCompleted()
        {
            EndFirmwareUpdate();
            // The base unit has its update; it is offered again only if the service still has a
            // newer one once the base unit reconnects.
            OnLineUpdater.AvailableUpdates.Remove(this);
        }

        private void FirmwareUpdateFailed(Exception exception, string message)
        {
            EndFirmwareUpdate();
            DialogManager.ShowCustomMessageBox(message, Strings.Error_Title);
        }

        private void EndFirmwareUpdate()
        {
            InstrumentController.ProgressChanged -= ProgressManager.SetProgress;
            InstrumentController.TaskCompleted -= FirmwareUpdateCompleted;
            InstrumentController.ErrorOccurred -= FirmwareUpdateFailed;

            ProgressManager.Close();
            DeleteOldDownload();
        }
    }
}
