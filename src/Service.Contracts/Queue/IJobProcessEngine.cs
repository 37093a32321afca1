using System;
using Brimerel.Xcalibur.Common.Models.Queue;

namespace Brimerel.Xcalibur.Service.Contracts.Queue
{
    public interface IJobProcessEngine
    {
        /// <summary>
        /// Ties each job's status to the life cycle of its workflow.
        /// </summary>
        void Init();

        event EventHandler<JobStatusChangedEventArgs> StatusChangedEvent;
    }
}
