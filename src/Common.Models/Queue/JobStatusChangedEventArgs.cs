/*
 * Argument of IJobProcessEngine.StatusChangedEvent that gives the job id and its new status.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.Queue
{
    public class JobStatusChangedEventArgs : EventArgs
    {
        public string JobId { get; set; }

        public string Status { get; set; }
    }
}
