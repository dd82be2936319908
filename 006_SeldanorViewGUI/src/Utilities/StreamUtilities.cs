using System;
using System.ComponentModel;
using System.IO;

namespace Seldanor.View.GUI.Utilities
{
    public static class StreamUtilities
    {
        /// <summary>
        /// Reads the stream to its end, reporting the share of length read so far to the worker
        /// and setting lastDataReceived each time data arrives, so a caller on another thread can
        /// tell a stalled download. Returns null as soon as the worker is asked to cancel.
        /// </summary>
        public static byte[] ReadToEndWithProgress(Stream stream, long length, BackgroundWorker backgroundWorker, ref DateTime lastDataReceived)
        {
            using (var memoryStream = new MemoryStream())
            {
                var buffer = new byte[81920];
                var lastPercentage = -1;
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (backgroundWorker.CancellationPending)
                    {
                        return null;
                    }

                    memoryStream.Write(buffer, 0, read);
                    lastDataReceived = DateTime.Now;

                    var percentage = length > 0 ? (int)Math.Min(100, 100 * memoryStream.Length / length) : 0;
                    if (percentage != lastPercentage)
                    {
                        lastPercentage = percentage;
                        backgroundWorker.ReportProgress(percentage);
                    }
                }

                return memoryStream.ToArray();
            }
        }
    }
}
