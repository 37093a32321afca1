/*
 * Relays events from the running service to every SignalR client connected to NotificationHub. The
 * constructor attaches handlers to the job engine's status event and to six observable streams:
 * experiment, device system, card, sequence data, method download session and detector data. Each
 * stream handler tests the runtime type of the incoming argument and calls SendAsync on all
 * clients, using a fixed method name per type. Stream errors and completions are only written to
 * the console. Because subscriptions happen in the constructor, events flow as soon as the
 * instance exists, and the empty Start exists only to satisfy Autofac's IStartable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.SignalR;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Events;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Common.Models.GhCard.Events;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Events;
using Brimerel.Xcalibur.Common.Models.Queue;
using Brimerel.Xcalibur.Common.Models.SequenceData;
using Brimerel.Xcalibur.Common.Models.SequenceData.Events;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Queue;
using Brimerel.Xcalibur.Service.Utilities;
using Autofac;
using Brimerel.Xcalibur.Common.Models.Detectors.Events;

namespace Brimerel.Xcalibur.Service.Host.Hubs
{
    /// <summary>
    /// Autofac builds IStartable components when the container is built, so this mediator is
    /// created eagerly and its subscriptions are live without any other component resolving it.
    /// </summary>
    internal class NotificationMediator : INotificationMediator, IStartable
    {
        /// <summary>
        /// Shared by every handler below; it is set once in the constructor and every broadcast
        /// goes through its Clients.All.
        /// </summary>
        private IHubContext<NotificationHub> _hubContext;

        /// <summary>
        /// All wiring happens here, so handlers can fire while the constructor is still running;
        /// _hubContext is assigned first so a handler never sees it null.
        /// </summary>
        public NotificationMediator(
            IJobProcessEngine jobProcessEngine,
            IExperimentRunMonitor monitor,
            ISubjectWrapper<DeviceSystemEventArgsBase> systemMonitor,
            ISubjectWrapper<GhCardEventArgsBase> ghCardSubject,
            ISubjectWrapper<SequenceDataEventArgsBase> sequenceDataMonitor,
            ISubjectWrapper<GhMethodDownloadSessionEventArgsBase> methodDownloadSessionSubject,
            ISubjectWrapper<DetectorDataEventArgsBase> detectorDataSubject,
            IHubContext<NotificationHub> hubContext)
        {
            _hubContext = hubContext;
            // The sender and event arguments come from the engine; the handler forwards the
            // arguments object unchanged.
            jobProcessEngine.StatusChangedEvent += ProcessEngineOnStatusChangedEvent;
            // The three delegates are the next, error and completion callbacks in that order; once
            // the error or completion callback runs, this subscription gets no further events.
            monitor.ExperimentEvents.Subscribe(
                OnExperimentEvent,
                OnExperimentError,
                () => Console.WriteLine("No more experiment events"));

            systemMonitor.Events.Subscribe(
                OnDeviceSystemEvent,
                OnDeviceSystemEventError,
                () => Console.WriteLine("No more experiment events"));
            ghCardSubject.Events.Subscribe(
                OnGhCardEvent,
                OnGhCardError,
                () => Console.WriteLine("No more experiment events"));

            sequenceDataMonitor.Events.Subscribe(
                OnSequenceDataEvent,
                OnSequenceDataError,
                () => Console.WriteLine("No more experiment events"));

            methodDownloadSessionSubject.Events.Subscribe(
                OnMethodDownloadSessionEvent,
                OnMethodDownloadSessionError,
                () => Console.WriteLine("No more experiment events"));

            detectorDataSubject.Events.Subscribe(
                OnDetectorDataInfoEvent,
                OnDetectorDataInfoError,
                () => Console.WriteLine("No more experiment events"));
        }

        [ExcludeFromCodeCoverage]
        private void OnExperimentEvent(ExperimentEventArgsBase args)
        {
            // The checks are separate ifs, not else-if. An argument matching several listed types
            // is sent once per match, and one matching none is dropped without a message.
            if (args is ExperimentStartEventArgs)
            {
                // These strings are the method names clients must register; changing one silently
                // stops delivery to clients listening under the old name.
                _hubContext.Clients.All.SendAsync("OnExperimentStartEvent", args);
            }

            if (args is ExperimentEndEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnExperimentEndEvent", args);
            }

            if (args is ExperimentAbortedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnExperimentAbortedEvent", args);
            }

            if (args is ExperimentInjectionSkippedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnExperimentInjectionSkippedEvent", args);
            }

            if (args is ExperimentRunStatusEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnExperimentRunStatusEvent", args);
            }

            if (args is ExperimentAcqRunStateChangedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnExperimentAcqRunStateChangedEvent", args);
            }

            if (args is ExperimentAcqRunEventNotifyEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnExperimentAcqRunEventNotifyEvent", args);
            }

            if (args is ExperimentAcqPauseResumeChangedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnExperimentAcqPauseResumeChangedEvent", args);
            }

            if (args is InjectionStartEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnInjectionStartEvent", args);
            }

            if (args is InjectionEndEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnInjectionEndEvent", args);
            }

            if (args is InjectionAcquireStartEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnInjectionAcquireStartEvent", args);
            }

            if (args is InjectionAcquireEndEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnInjectionAcquireEndEvent", args);
            }

            if (args is InjectionStatusChangedEventArgs)
            {
                // This name and the two after it have no "Event" suffix, unlike the earlier ones,
                // so clients must use them exactly as written.
                _hubContext.Clients.All.SendAsync("OnInjectionStatusChanged", args);
            }

            if (args is InjectionFileNameChangedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnInjectionFileNameChanged", args);
            }

            if (args is InjectionErrorEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnInjectionError", args);
            }
        }

        /// <summary>
        /// The error is written to the console. The experiment stream still terminates, and clients
        /// get no signal that it stopped.
        /// </summary>
        private void OnExperimentError(Exception ex)
        {
            Console.WriteLine("Experiment events error: " + ex);
        }

        [ExcludeFromCodeCoverage]
        private void OnDeviceSystemEvent(DeviceSystemEventArgsBase args)
        {
            // The argument is broadcast as its concrete type; for example, an
            // AcquisitionStateChangedEventArgs goes out only under "OnAcquisitionStateChanged".
            if (args is AcquisitionStateChangedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnAcquisitionStateChanged", args);
            }
            
            if (args is DeviceStatusChangedEventArgs)
            {
                // The client name is "OnDeviceSystemStatusChangedEvent", which does not follow the
                // argument's type name, so the link cannot be found by searching for the type.
                _hubContext.Clients.All.SendAsync("OnDeviceSystemStatusChangedEvent", args);
            }

            if (args is AcquisitionServiceStateChangedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnAcquisitionServiceStateChangedEvent", args);
            }
        }

        /// <summary>
        /// The error goes only to the console; after it, the device system subscription receives
        /// nothing more.
        /// </summary>
        private void OnDeviceSystemEventError(Exception ex)
        {
            Console.WriteLine("Device system events error: " + ex);
        }

        [ExcludeFromCodeCoverage]
        private void OnSequenceDataEvent(SequenceDataEventArgsBase args)
        {
            // Only these two sequence data types reach clients; any other subtype of the base
            // class is ignored.
            if (args is SampleChangedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnSequenceDataSampleChangedEvent", args);
            }

            if (args is SequenceListChangedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnSequenceDataListChangedEvent", args);
            }
        }

        /// <summary>
        /// Writes the exception, including its message and stack trace, to the console, and sends
        /// nothing to clients.
        /// </summary>
        private void OnSequenceDataError(Exception ex)
        {
            Console.WriteLine("Sequence data events error: " + ex);
        }

        [ExcludeFromCodeCoverage]
        private void OnMethodDownloadSessionEvent(GhMethodDownloadSessionEventArgsBase args)
        {
            // Progress, completed, error and cancelled notifications are each sent under their own
            // name, so a client following one session must listen for all four.
            if (args is GhMethodDownloadSessionProgressEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnDownloadSessionProgressEvent", args);
            }

            if (args is GhMethodDownloadSessionCompletedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnDownloadSessionCompletedEvent", args);
            }

            if (args is GhMethodDownloadSessionErrorEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnDownloadSessionErrorEvent", args);
            }

            if (args is GhMethodDownloadSessionCancelledEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnDownloadSessionCancelledEvent", args);
            }
        }

        /// <summary>
        /// Logging is the only action; a failure of the stream itself is not turned into an
        /// "OnDownloadSessionErrorEvent" for clients.
        /// </summary>
        private void OnMethodDownloadSessionError(Exception ex)
        {
            Console.WriteLine("Method download session events error: " + ex);
        }

        [ExcludeFromCodeCoverage]
        private void OnGhCardEvent(GhCardEventArgsBase args)
        {
            // Card events are sent under names without the "Event" suffix; the optimization status
            // type goes out as "OnGhCardOptimizeStatusChanged".
            if (args is GhCardInsertedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnGhCardInserted", args);
            }

            if (args is GhCardOptimizeCompletedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnGhCardOptimizeCompleted", args);
            }

            if (args is GhCardFailureEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnGhCardFailure", args);
            }

            if (args is GhCardOptimizationStatusEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnGhCardOptimizeStatusChanged", args);
            }

            // Source changed and source detected are separate types with separate client names; an
            // argument of either type triggers only its own broadcast unless it also matches
            // another listed type.
            if (args is GhDeviceSourceChangedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnGhDeviceSourceChanged", args);
            }

            if (args is GhDeviceSourceDetectedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnGhDeviceSourceDetected", args);
            }

            if (args is GhEquilibrateRequestCompletedEventArgs)
            {
                _hubContext.Clients.All.SendAsync("OnGhEquilibrateRequestCompleted", args);
            }
        }

        /// <summary>
        /// The card stream's error is written to the console only, with no notice to clients.
        /// </summary>
        private void OnGhCardError(Exception ex)
        {
            Console.WriteLine("GhCard events error: " + ex);
        }

        [ExcludeFromCodeCoverage]
        private void OnDetectorDataInfoEvent(DetectorDataEventArgsBase args)
        {
            // Only NominalFlowGradientEventArgs is forwarded from the detector stream; every other
            // detector data type is dropped.
            if (args is NominalFlowGradientEventArgs)
            {
               _hubContext.Clients.All.SendAsync("OnNominalFlowGradientEvent", args);
            }
        }

        /// <summary>
        /// Writes the detector stream's failure to the console; no message reaches hub clients.
        /// </summary>
        private void OnDetectorDataInfoError(Exception ex)
        {
            Console.WriteLine("Detector data events error: " + ex);
        }

        [ExcludeFromCodeCoverage]
        private void ProcessEngineOnStatusChangedEvent(object sender, JobStatusChangedEventArgs jobStatusChangedEventArgs)
        {
            // Every status change is forwarded with no type check and without the sender, so
            // clients receive only the event arguments.
            _hubContext.Clients.All.SendAsync("OnJobStatusChanged", jobStatusChangedEventArgs);
        }

        /// <summary>
        /// Intentionally empty: all setup is done in the constructor, and this method exists only
        /// because IStartable requires it.
        /// </summary>
        public void Start()
        {
        }
    }
}
