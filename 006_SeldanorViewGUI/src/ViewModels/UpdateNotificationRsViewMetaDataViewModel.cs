/*
 * Downloads a software package and hands it to its installer. The update command's action passes
 * two delegates to DoWork: the first requests the download and reads the response stream on a
 * separate thread, under a 20-second no-data watchdog. It then writes the bytes as a zip into a
 * temporary folder and extracts them there. The second delegate runs the save check, clears dirty
 * session flags, starts setup.exe from that folder and closes the main window.
 */
namespace Seldanor.View.GUI.ViewModels
{
    using SelvoDor.X2.WebAPI.Models;
    using Seldanor.View.GUI.OnLine;
    using Seldanor.View.GUI.Utilities;
    using Seldanor.View.Language;
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Windows;

    public sealed class UpdateNotificationRsViewMetaDataViewModel : UpdateNotificationMetaDataViewModel
    {
        public UpdateNotificationRsViewMetaDataViewModel(
            string applicationName,
            int interfaceGeneration,
            string version,
            string imagePath,
            string marketVersion,
            MainWindowViewModel mainWindowViewModel,
            X2OnlineCommunication x2OnlineCommunication,
            OnLineUpdater onLineUpdater) :
            base(
                applicationName,
                interfaceGeneration,
                version,
                imagePath,
                marketVersion,
                mainWindowViewModel,
                x2OnlineCommunication,
                onLineUpdater)
        {
            // The constructor only forwards everything to the base class and binds the update
            // command to the download action.
            UpdateCommand = new RelayCommand(UpdateExecute);
        }
        
        private void UpdateExecute(object obj)
        {
            DoWork(
                () =>
                    {
                        // The request names the package by interface generation, software id and
                        // version; a null response is reported with the same timeout message as a
                        // stalled stream.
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

                        // Passed by ref to the reader so it can be moved forward as data arrives;
                        // the polling loop compares against it to detect a stall.
                        DateTime lastDataReceived = DateTime.Now;
                        byte[] bytes = null;
                        // An exception thrown on the reader thread would not reach this delegate,
                        // so it is stored here and rethrown after the thread ends.
                        Exception workerError = null;
                        Thread worker =
                            new Thread(
                                () =>
                                    {
                                        try
                                        {
                                            bytes = StreamUtilities.ReadToEndWithProgress(response.File, response.FileLength, BackgroundWorker, ref lastDataReceived);
                                        }
                                        catch (Exception ex)
                                        {
                                            workerError = ex;
                                        }
                                    });

                        //Make the thread a background thread so it does not keep the software alive.
                        worker.IsBackground = true;
                        worker.Start();

                        while (true)
                        {
                            // The timeout counts from the last received data, not from the start,
                            // so a long but steady download continues; for example, 21 seconds
                            // without new data aborts the reader and throws.
                            if (DateTime.Now.Subtract(lastDataReceived).TotalSeconds > 20)
                            {
                                worker.Abort();
                                throw new CommunicationException(Strings.VmConnections_MetaDataOnUpdateX2BaseUnit_The_download_timed_out_);
                            }

                            // The loop ends once the reader finishes, whether it succeeded or
                            // stored an error; it polls every 100 ms.
                            if (!worker.IsAlive)
                            {
                                break;
                            }
                            Thread.Sleep(100);
                        }

                        if (workerError != null)
                        {
                            // The reader's exception is rethrown as a CommunicationException that
                            // keeps its message and carries it as the inner exception.
                            throw new CommunicationException(workerError.Message, workerError);
                        }

                        BackgroundWorker.ReportProgress(100);

                        // The zip is extracted into the same folder where setup.exe is later
                        // started from.
                        System.IO.File.WriteAllBytes(MyDirectoryName + MyZipFileName, bytes);
                        System.IO.Compression.ZipFile.ExtractToDirectory(MyDirectoryName + MyZipFileName, MyDirectoryName);
                    },
                WorkAfterX2ViewSoftwareDownloadComplete);

            // This is called after DoWork has been handed both delegates.
            ProgressManager.Show(
                Application.Current.MainWindow,
                Strings.VmConnections_MetaDataOnUpdateX2View_Downloading_X2_View_software_,
                true,
                true,
                true,
                false);
        }

        private void WorkAfterX2ViewSoftwareDownloadComplete()
        {
            try
            {
                // If the save check does not allow continuing, the downloaded files are deleted
                // and the application keeps running.
                bool canContinue = MainWindowViewModel.PerformSaveCheck();
                if (!canContinue)
                {
                    DeleteOldDownload();
                    return;
                }

                // After the save check has passed, the flag is cleared on every session still
                // marked dirty before the window closes.
                foreach (var it in MainWindowViewModel.Domain.SessionsHandler.AllSessionControllers.Where(it => it.SessionDirty == true))
                {
                    it.SessionDirty = false;
                }

                Domain.Utilities.ProcessWrapper.Start(MyDirectoryName + "/setup.exe");
                Application.Current.MainWindow.Close();
            }
            catch (Exception)
            {
                // On any failure, the current executable is started again and the dispatcher is
                // shut down, so the application restarts instead of staying half closed.
                Domain.Utilities.ProcessWrapper.Start(System.Windows.Forms.Application.ExecutablePath);
                Application.Current.Dispatcher.InvokeShutdown();
            }
        }
    }
}
