/*
 * Base class that runs one piece of work at a time on a BackgroundWorker and reports the outcome
 * through events. DoWork records the caller's UI culture, attaches the work handler and starts the
 * worker. The handler applies that culture on the worker thread, runs the action and detaches
 * itself. When the work succeeds, TaskCompleted is raised and the optional follow-up action then
 * runs once. When it fails, the handler is detached, the follow-up is dropped and ErrorOccurred is
 * raised.
 */
namespace Seldanor.View.Domain.Utilities
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Threading;

    public class ThreadHandler : IThreadHandler
    {
        public event Action<int> ProgressChanged;

        public event Action TaskCompleted;

        public event Action<Exception, string> ErrorOccurred;

        private Action workAfterFinish;
        /// <summary>
        /// Static, so every instance shares it and it holds the culture of whichever start ran
        /// last.
        /// </summary>
        private static CultureInfo selectedUICulture;
        protected BackgroundWorker BackgroundWorker;

        public bool Busy
        {
            get
            {
                return BackgroundWorker.IsBusy;
            }
        }

        protected ThreadHandler()
        {
            BackgroundWorker = new BackgroundWorker
                                   {
                                       WorkerReportsProgress = true,
                                       WorkerSupportsCancellation = true
                                   };

            BackgroundWorker.RunWorkerCompleted += BackgroundWorkerOnRunWorkerCompleted;
            BackgroundWorker.ProgressChanged += BackgroundWorkerOnProgressChanged;
        }

        /// <summary>
        /// Only sets CancellationPending, which derived work must check through BackgroundWorker
        /// itself. A cancelled run that throws no error still raises TaskCompleted.
        /// </summary>
        public void Cancel()
        {
            BackgroundWorker.CancelAsync();
        }

        protected void DoWork(Action asynchronousWork)
        {
            StartAsyncWorker(asynchronousWork);
        }

        protected void DoWork(Action asynchronousWork, Action synchronousWorkAfterWorkerComplete)
        {
            workAfterFinish = synchronousWorkAfterWorkerComplete;
            StartAsyncWorker(asynchronousWork);
        }

        private void StartAsyncWorker(Action asynchronousWork)
        {
            UpdateSelectedUICulture();

            // RunWorkerAsync throws when the worker is already busy, so callers should check Busy
            // before starting.
            BackgroundWorker.DoWork += BackgroundWorkerOnDoWork;
            BackgroundWorker.RunWorkerAsync(asynchronousWork);
        }

        private static void UpdateSelectedUICulture()
        {
            selectedUICulture = Thread.CurrentThread.CurrentUICulture;
        }

        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            Thread.CurrentThread.CurrentUICulture = selectedUICulture;
            ((Action)doWorkEventArgs.Argument)();
            // This line is skipped when the action throws. In that case the completion handler
            // detaches the handler, so it is not attached twice on the next start.
            BackgroundWorker.DoWork -= BackgroundWorkerOnDoWork;
        }

        private void BackgroundWorkerOnProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(progressChangedEventArgs.ProgressPercentage);
            }
        }

        private void BackgroundWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            if (runWorkerCompletedEventArgs.Error == null)
            {
                if (TaskCompleted != null)
                {
                    TaskCompleted();
                }
                if (workAfterFinish != null)
                {
                    workAfterFinish();
                    workAfterFinish = null;
                }
                return;
            }

            BackgroundWorker.DoWork -= BackgroundWorkerOnDoWork;
            this.workAfterFinish = null;

            if (this.ErrorOccurred != null)
            {
                // Handlers receive the innermost exception together with the message of the outer
                // one.
                this.ErrorOccurred(runWorkerCompletedEventArgs.Error.GetBaseException(), runWorkerCompletedEventArgs.Error.Message);
            }
        }
    }
}
