/*
 * Carries the outcome of one share request, keyed by its request id: either the exception from a
 * failed attempt, or a shared flag with the file names.
 */
using System;
using System.Collections.Generic;

namespace Zendanix.Belmerel.XFDroidPlatform
{
    public class FilesSharedEventArgs : EventArgs
    {
        public FilesSharedEventArgs(int id, Exception ex)
        {
            // The failure form requires an exception, so Shared stays false and Filenames stays
            // null.
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));

            RequestId = id;
            Exception = ex;
        }

        public FilesSharedEventArgs(int id, bool shared, List<string> filenames)
        {
            RequestId = id;
            Shared = shared;
            Filenames = filenames;
        }

        public int RequestId { get; private set; }
        public Exception Exception { get; private set; }
        public bool Shared { get; private set; }
        public List<string> Filenames { get; private set; }
    }
}
