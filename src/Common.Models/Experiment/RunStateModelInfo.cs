/*
 * Snapshots the acquisition run state. Both current ids are Guid.Empty while no injection is in
 * progress.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public class RunStateModelInfo
    {
        /// <summary>
        /// Stopped, Running or Paused.
        /// </summary>
        public string State { get; set; }

        public Guid CurrentSequenceId { get; set; }

        public Guid CurrentSampleId { get; set; }
    }
}
