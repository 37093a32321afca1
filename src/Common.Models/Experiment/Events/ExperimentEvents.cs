/*
 * Defines the event arguments published about experiment runs and their injections. Every type
 * inherits the job id from the base, so a subscriber can filter any event by job. The injection
 * events also name their sample by Guid. The base is not an EventArgs subclass, so these are plain
 * objects rather than classic .NET event arguments.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.Experiment.Events
{
    public class ExperimentEventArgsBase
    {
        public string JobId { get; set; }
    }

    public class ExperimentStartEventArgs : ExperimentEventArgsBase
    {
    }

    public class ExperimentEndEventArgs : ExperimentEventArgsBase
    {
    }

    public class ExperimentAbortedEventArgs : ExperimentEventArgsBase
    {
    }

    /// <summary>
    /// AcquisitionController publishes this for each sample that was still Pending when
    /// RemoveSamples took it out of its sequence.
    /// </summary>
    public class ExperimentInjectionSkippedEventArgs : ExperimentEventArgsBase
    {
        public Guid SampleId { get; set; }
    }

    /// <summary>
    /// How many samples of the job are done out of its total.
    /// </summary>
    public class ExperimentRunStatusEventArgs : ExperimentEventArgsBase
    {
        /// <summary>
        /// AcquisitionController counts the job's queued samples that are Acquired or Failed here,
        /// and counts all of them in Total.
        /// </summary>
        public int Completed { get; set; }

        public int Total { get; set; }
    }

    public class ExperimentAcqRunStateChangedEventArgs : ExperimentEventArgsBase
    {
        public string State { get; set; }
    }

    /// <summary>
    /// An event was posted to the job's workflow.
    /// </summary>
    public class ExperimentAcqRunEventNotifyEventArgs : ExperimentEventArgsBase
    {
        public string EventName { get; set; }
    }

    public class ExperimentAcqPauseResumeChangedEventArgs : ExperimentEventArgsBase
    {
        public bool IsPaused { get; set; }
    }

    public class InjectionStartEventArgs : ExperimentEventArgsBase
    {
        public Guid SampleId { get; set; }
    }

    public class InjectionEndEventArgs : ExperimentEventArgsBase
    {
        public Guid SampleId { get; set; }
    }

    public class InjectionAcquireStartEventArgs : ExperimentEventArgsBase
    {
        public Guid SampleId { get; set; }
    }

    public class InjectionAcquireEndEventArgs : ExperimentEventArgsBase
    {
        public Guid SampleId { get; set; }
    }

    public class InjectionStatusChangedEventArgs : ExperimentEventArgsBase
    {
        public Guid SampleId { get; set; }

        /// <summary>
        /// Holds one of the sample status strings Pending, Acquiring, Acquired or Failed, read when
        /// the event is built.
        /// </summary>
        public string Status { get; set; }
    }

    public class InjectionFileNameChangedEventArgs : ExperimentEventArgsBase
    {
        public Guid SampleId { get; set; }

        public string FileName { get; set; }
    }

    public class InjectionErrorEventArgs : ExperimentEventArgsBase
    {
        public Guid SampleId { get; set; }

        /// <summary>
        /// Holds the simulated MS error id, or UnknownError (1500) when no instrument is connected.
        /// </summary>
        public int ErrorId { get; set; }
    }
}
