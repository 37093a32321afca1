/*
 * Snapshots a download session: its state, its progress as completed out of total, and any error
 * text.
 */
namespace Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model
{
    public class GhMethodDownloadSessionStatus
    {
        public string SessionId { get; set; }

        /// <summary>
        /// Running, Completed, Error or Cancelled.
        /// </summary>
        public string State { get; set; }

        public int Completed { get; set; }

        public int Total { get; set; }

        public string Error { get; set; }
    }
}
