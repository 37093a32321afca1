/*
 * Defines the events of a method download session, and each one is keyed by the session id it
 * inherits from the base. The progress event reports items completed out of the total. There are
 * also completed, cancelled and error events, and the error event carries a message.
 */
namespace Brimerel.Xcalibur.Common.Models.GhMethodDownload.Events
{
    public class GhMethodDownloadSessionEventArgsBase
    {
        public string SessionId { get; set; }
    }

    public class GhMethodDownloadSessionProgressEventArgs : GhMethodDownloadSessionEventArgsBase
    {
        public int Completed { get; set; }

        public int Total { get; set; }
    }

    public class GhMethodDownloadSessionCompletedEventArgs : GhMethodDownloadSessionEventArgsBase
    {
    }

    public class GhMethodDownloadSessionErrorEventArgs : GhMethodDownloadSessionEventArgsBase
    {
        public string Message { get; set; }
    }

    public class GhMethodDownloadSessionCancelledEventArgs : GhMethodDownloadSessionEventArgsBase
    {
    }
}
