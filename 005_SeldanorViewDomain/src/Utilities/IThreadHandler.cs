/*
 * Reports background work through error, progress and completion events, along with Busy and
 * Cancel.
 */
using System;

namespace Seldanor.View.Domain.Utilities
{
    public interface IThreadHandler
    {
        event Action<Exception, string> ErrorOccurred;
        event Action<int> ProgressChanged;
        event Action TaskCompleted;

        bool Busy { get; }
        void Cancel();
    }
}
