/*
 * Exposes the stream of experiment events that AuditTrailManager subscribes to.
 */
using System;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;

namespace Brimerel.Xcalibur.Service.Contracts
{
    public interface IExperimentRunMonitor
    {
        IObservable<ExperimentEventArgsBase> ExperimentEvents { get; }
    }
}
