/*
 * An immutable progress snapshot: a current and a maximum value plus caller state, checked once
 * when it is built. HidSdkConnection passes these values on as file name, current and maximum.
 */
using System;

namespace X2Sdk.Communication
{
    internal class ProgressEventArgs
    {
        public int CurrentProgress { get; private set; }

        public int MaxProgress { get; private set; }

        public object UserState { get; private set; }

        public ProgressEventArgs(int currentProgress, int maxProgress, object userState)
        {
            // Equal values are allowed, so 10 of 10 is valid, while 11 of 10 throws.
            if (currentProgress > maxProgress)
            {
                throw new ArgumentException("Argument currentProgress may not be larger than maxProgress.",
                    nameof(currentProgress));
            }

            CurrentProgress = currentProgress;
            MaxProgress = maxProgress;
            UserState = userState;
        }
    }
}
