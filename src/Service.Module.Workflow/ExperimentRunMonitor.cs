/*
 * Exposes the shared experiment event stream and remembers the latest run status event published
 * on it.
 */
using System;
using System.Reactive.Linq;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.Workflow
{
    /// <summary>
    /// The experiment events, and the last run status among them.
    /// </summary>
    public class ExperimentRunMonitor : IExperimentRunMonitor
    {
        public ExperimentRunMonitor(ISubjectWrapper<ExperimentEventArgsBase> events)
        {
            ExperimentEvents = events.Events;
            // The returned subscription is dropped and left running; LastRunStatus stays null
            // until the first status event is published.
            ExperimentEvents.OfType<ExperimentRunStatusEventArgs>().Subscribe(status => LastRunStatus = status);
        }

        public IObservable<ExperimentEventArgsBase> ExperimentEvents { get; }

        public ExperimentRunStatusEventArgs LastRunStatus { get; private set; }
    }
}
