/*
 * Holds the in-memory acquisition queue and drives it with one background loop launched by Start.
 * Callers add, inspect and remove sequences and samples, and change the run state, all under a
 * single lock. The loop takes the next sample under that lock, then simulates the injection
 * outside it by waiting StepTime milliseconds, then records the outcome under the lock again.
 * Progress goes out on three event streams (experiment, device system and sequence data), always
 * published after the lock is released. PostIfCompleted reports a finished sequence to its job's
 * workflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Constants;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Events;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Models;
using Brimerel.Xcalibur.Common.Models.Exceptions;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Common.Models.SequenceData;
using Brimerel.Xcalibur.Common.Models.SequenceData.Events;
using Brimerel.Xcalibur.Common.Models.SequenceData.Models;
using Brimerel.Xcalibur.Service.Contracts.Acquisition;
using Brimerel.Xcalibur.Service.Contracts.Queue;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Brimerel.Xcalibur.Service.Module.Instrument;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.Acquisition
{
    /// <summary>
    /// The acquisition queue. While the run state is Running, a loop acquires, in queue order, the
    /// first Pending sample whose job is Running. A sequence with no sample left to acquire posts
    /// "AcquisitionCompleted" to its job.
    /// </summary>
    public class AcquisitionController : IAcquisitionController, IStartable
    {
        /// <summary>
        /// These are the sample statuses. Pending and Acquiring count as work left; Acquired and
        /// Failed count as done.
        /// </summary>
        private const string Pending = "Pending";
        private const string Acquiring = "Acquiring";
        private const string Acquired = "Acquired";
        private const string Failed = "Failed";
        /// <summary>
        /// These are the run states. TakeNextSample also compares job statuses against Running.
        /// </summary>
        private const string Running = "Running";
        private const string Paused = "Paused";
        private const string Stopped = "Stopped";

        /// <summary>
        /// Guards _sequences, the samples' lists and statuses, _runState and _injection.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<AcquisitionSequenceInfo> _sequences = new List<AcquisitionSequenceInfo>();
        /// <summary>
        /// Starts as Running, so queued samples of Running jobs are acquired without any StartRun
        /// call.
        /// </summary>
        private readonly RunStateModelInfo _runState = new RunStateModelInfo { State = Running };
        private readonly GlobalData _data;
        private readonly DeviceManager _deviceManager;
        private readonly IActionQueueManager _actionQueueManager;
        private readonly IWorkflowRunHost _runHost;
        private readonly ISubjectWrapper<ExperimentEventArgsBase> _experimentEvents;
        private readonly ISubjectWrapper<DeviceSystemEventArgsBase> _systemEvents;
        private readonly ISubjectWrapper<SequenceDataEventArgsBase> _sequenceEvents;
        /// <summary>
        /// Non-null only between TakeNextSample and the final lock in Acquire, exactly while
        /// CurrentSequenceId is set.
        /// </summary>
        private CancellationTokenSource _injection;

        public AcquisitionController(GlobalData data, DeviceManager deviceManager,
            IActionQueueManager actionQueueManager, IWorkflowRunHost runHost,
            ISubjectWrapper<ExperimentEventArgsBase> experimentEvents,
            ISubjectWrapper<DeviceSystemEventArgsBase> systemEvents,
            ISubjectWrapper<SequenceDataEventArgsBase> sequenceEvents)
        {
            _data = data;
            _deviceManager = deviceManager;
            _actionQueueManager = actionQueueManager;
            _runHost = runHost;
            _experimentEvents = experimentEvents;
            _systemEvents = systemEvents;
            _sequenceEvents = sequenceEvents;
        }

        public void Start()
        {
            // The loop has no exit condition and awaits each Acquire before taking the next
            // sample, so injections never overlap.
            Task.Run(async () =>
            {
                while (true)
                {
                    var next = TakeNextSample();
                    if (next == null)
                    {
                        // When nothing is ready, the loop polls again after 100 ms instead of
                        // waiting on a signal, so a new sequence or a resumed run is picked up
                        // within about that time.
                        await Task.Delay(100);
                        continue;
                    }

                    // The token comes from the source stored in _injection, which lets StopRun and
                    // RemoveSequence cancel this injection.
                    await Acquire(next.Value.Sequence, next.Value.Sample, next.Value.Cancellation.Token);
                }
            });
        }

        public Guid AddSequence(string jobId, string name, string[] samples)
        {
            // Each sample name gets a fresh id and starts Pending. Duplicate names are allowed,
            // because ids rather than names identify samples. A null array makes Select throw.
            var sequence = new AcquisitionSequenceInfo
            {
                Id = Guid.NewGuid(), Name = name, JobId = jobId,
                Samples = samples.Select(s => new SampleInformationModel { Id = Guid.NewGuid(), Name = s, Status = Pending }).ToList()
            };
            lock (_lock)
            {
                _sequences.Add(sequence);
            }

            _sequenceEvents.Publish(new SequenceListChangedEventArgs { SequenceId = sequence.Id });
            // With an empty sample array nothing is Pending, so the job is told
            // AcquisitionCompleted immediately.
            PostIfCompleted(sequence);
            return sequence.Id;
        }

        public Task<Guid[]> GetSequenceQueue(string jobId)
        {
            lock (_lock)
            {
                // Lists sequences in insertion order, the same order TakeNextSample scans. ToArray
                // runs inside the lock, so the snapshot is consistent.
                return Task.FromResult(_sequences.Where(s => string.IsNullOrEmpty(jobId) || s.JobId == jobId)
                    .Select(s => s.Id).ToArray());
            }
        }

        public AcquisitionSequenceInfo GetSequenceDetails(Guid sequenceId)
        {
            lock (_lock)
            {
                // Throws ArgumentException for an unknown id.
                var sequence = FindSequence(sequenceId);
                // Copies the list so callers can enumerate it while the loop works. The sample
                // objects are shared, so their statuses keep changing.
                return new AcquisitionSequenceInfo
                {
                    Id = sequence.Id, Name = sequence.Name, JobId = sequence.JobId,
                    Samples = sequence.Samples.ToList()
                };
            }
        }

        /// <summary>
        /// Removes the sequence and aborts its injection in progress.
        /// </summary>
        public Task<bool> RemoveSequence(Guid sequenceId)
        {
            AcquisitionSequenceInfo sequence;
            lock (_lock)
            {
                // An unknown id throws ArgumentException before anything is removed.
                sequence = FindSequence(sequenceId);
                _sequences.Remove(sequence);
                // The ids match only while one of this sequence's samples is being injected.
                if (_runState.CurrentSequenceId == sequenceId)
                {
                    // When Acquire is waiting, the cancel puts its sample back to Pending. The
                    // later PostIfCompleted in Acquire then finds work left and posts nothing
                    // more.
                    _injection.Cancel();
                }
            }

            _sequenceEvents.Publish(new SequenceListChangedEventArgs { SequenceId = sequenceId });
            // Posts AcquisitionCompleted whatever the statuses of the removed samples.
            _runHost.PostEvent(sequence.JobId, "AcquisitionCompleted", null);
            return Task.FromResult(true);
        }

        public Task<SampleInformationModel> GetSampleInformation(Guid sequenceId, Guid sampleId)
        {
            lock (_lock)
            {
                // Returns the live sample object, not a copy. An unknown sequence or sample id
                // throws ArgumentException.
                return Task.FromResult(FindSample(FindSequence(sequenceId), sampleId));
            }
        }

        public Task<bool> RemoveSample(Guid sequenceId, Guid sampleId) => RemoveSamples(sequenceId, new[] { sampleId });

        /// <summary>
        /// Removes the samples, skipping those that are Pending; false, removing none, when one of
        /// them is in acquisition.
        /// </summary>
        public Task<bool> RemoveSamples(Guid sequenceId, Guid[] sampleIds)
        {
            AcquisitionSequenceInfo sequence;
            List<SampleInformationModel> samples;
            lock (_lock)
            {
                sequence = FindSequence(sequenceId);
                // Every id must exist; a single unknown id throws ArgumentException before
                // anything is removed.
                samples = sampleIds.Select(id => FindSample(sequence, id)).ToList();
                // The check is all-or-nothing: one Acquiring sample rejects the whole request.
                if (samples.Any(s => s.Status == Acquiring))
                {
                    return Task.FromResult(false);
                }

                // Acquired and Failed samples are removed along with Pending ones.
                sequence.Samples.RemoveAll(samples.Contains);
            }

            // Only samples that were still Pending are reported as skipped injections.
            foreach (var sample in samples.Where(s => s.Status == Pending))
            {
                _experimentEvents.Publish(new ExperimentInjectionSkippedEventArgs { JobId = sequence.JobId, SampleId = sample.Id });
            }

            // Removing a sequence's last Pending samples posts AcquisitionCompleted. For example,
            // removing the Pending sample from [Acquired, Pending] leaves no work, so the post is
            // sent.
            PostIfCompleted(sequence);
            return Task.FromResult(true);
        }

        public bool IsAcquisitionQueueBusy()
        {
            lock (_lock)
            {
                // True while any queued sample of any job is Pending or Acquiring, whatever the
                // run state, so a Paused queue with Pending samples still counts as busy.
                return _sequences.SelectMany(s => s.Samples).Any(s => s.Status == Pending || s.Status == Acquiring);
            }
        }

        public RunStateModelInfo GetRunStateInformation()
        {
            lock (_lock)
            {
                // Returns a copy, so callers never see the fields change under them.
                return new RunStateModelInfo
                {
                    State = _runState.State,
                    CurrentSequenceId = _runState.CurrentSequenceId,
                    CurrentSampleId = _runState.CurrentSampleId
                };
            }
        }

        public bool IsPaused() => GetRunStateInformation().State == Paused;

        /// <summary>
        /// Only Running can become Paused. Pausing while Paused or Stopped returns false and
        /// publishes nothing.
        /// </summary>
        public bool Pause() =>
            SetRunState(new[] { Running }, Paused, new ExperimentAcqPauseResumeChangedEventArgs { IsPaused = true });

        /// <summary>
        /// Moves only from Paused to Running; a Stopped run needs StartRun instead.
        /// </summary>
        public bool ResumeExperimentAcqService() =>
            SetRunState(new[] { Paused }, Running, new ExperimentAcqPauseResumeChangedEventArgs { IsPaused = false });

        /// <summary>
        /// Moves only from Stopped to Running.
        /// </summary>
        public bool StartRun() =>
            SetRunState(new[] { Stopped }, Running, new ExperimentAcqRunStateChangedEventArgs { State = Running });

        /// <summary>
        /// Stops the run; the injection in progress is aborted and its sample is Pending again.
        /// </summary>
        public bool StopRun() =>
            SetRunState(new[] { Running, Paused }, Stopped, new ExperimentAcqRunStateChangedEventArgs { State = Stopped });

        /// <summary>
        /// The empty name asks for every device, as the interface documents for
        /// GetAllDevicesStatus.
        /// </summary>
        public SystemInfo GetSystemInformation() => new SystemInfo
        {
            IsSimulationEnabled = _data.IsSimulationEnabled,
            Devices = _deviceManager.GetAllDevicesStatus(string.Empty)
        };

        public DeviceDetailStatus[] GetAllDevicesStatus(string deviceName) => _deviceManager.GetAllDevicesStatus(deviceName);

        public void SetAllDevicesOperationMode(DeviceOperatingModeEnum mode) =>
            _deviceManager.SetOperatingMode(string.Empty, mode);

        public void SetDeviceOperatingMode(string deviceName, DeviceOperatingModeEnum mode) =>
            _deviceManager.SetOperatingMode(deviceName, mode);

        /// <summary>
        /// Callers must hold _lock. An absent id throws ArgumentException that names the id.
        /// </summary>
        private AcquisitionSequenceInfo FindSequence(Guid sequenceId) =>
            _sequences.FirstOrDefault(s => s.Id == sequenceId) ?? throw new ArgumentException($"Unknown sequence {sequenceId}");

        /// <summary>
        /// Callers must hold _lock. An absent id throws ArgumentException that names the id.
        /// </summary>
        private static SampleInformationModel FindSample(AcquisitionSequenceInfo sequence, Guid sampleId) =>
            sequence.Samples.FirstOrDefault(s => s.Id == sampleId) ?? throw new ArgumentException($"Unknown sample {sampleId}");

        /// <summary>
        /// Shared transition for Pause, ResumeExperimentAcqService, StartRun and StopRun. It moves
        /// to the new state only when the current state is listed in from; otherwise it returns
        /// false.
        /// </summary>
        private bool SetRunState(string[] from, string to, ExperimentEventArgsBase args)
        {
            lock (_lock)
            {
                if (!from.Contains(_runState.State))
                {
                    return false;
                }

                _runState.State = to;
                // Stopping cancels any injection in progress, and Acquire then resets that sample
                // to Pending so a later StartRun acquires it again. Pausing does not cancel: the
                // current injection finishes, and only the next one waits.
                if (to == Stopped)
                {
                    _injection?.Cancel();
                }
            }

            // Events are published after the lock is released, so slow subscribers do not hold up
            // other users of the lock.
            _experimentEvents.Publish(args);
            _systemEvents.Publish(new AcquisitionServiceStateChangedEventArgs { State = to });
            return true;
        }

        /// <summary>
        /// Marks the next sample to acquire as Acquiring; null when there is none or the run state
        /// is not Running.
        /// </summary>
        private (AcquisitionSequenceInfo Sequence, SampleInformationModel Sample, CancellationTokenSource Cancellation)? TakeNextSample()
        {
            lock (_lock)
            {
                // Paused and Stopped both return null, which leaves the loop polling.
                if (_runState.State != Running)
                {
                    return null;
                }

                // Scans sequences in queue order and skips those whose job is unknown or not
                // Running. For example, with sequence A (job Paused) and then B (job Running), B's
                // first Pending sample is taken.
                foreach (var sequence in _sequences.Where(s => _actionQueueManager.GetJob(s.JobId)?.Status == Running))
                {
                    // Within a sequence, the earliest Pending sample wins, and any Acquired or
                    // Failed samples before it are passed over.
                    var sample = sequence.Samples.FirstOrDefault(s => s.Status == Pending);
                    if (sample != null)
                    {
                        // Marking the sample Acquiring inside the lock blocks RemoveSamples from
                        // removing it and stops the next scan from picking it again.
                        sample.Status = Acquiring;
                        _runState.CurrentSequenceId = sequence.Id;
                        _runState.CurrentSampleId = sample.Id;
                        // A new source is created for each injection, so a cancel affects only
                        // this one.
                        _injection = new CancellationTokenSource();
                        return (sequence, sample, _injection);
                    }
                }

                return null;
            }
        }

        private async Task Acquire(AcquisitionSequenceInfo sequence, SampleInformationModel sample, CancellationToken token)
        {
            var jobId = sequence.JobId;
            _experimentEvents.Publish(new InjectionStartEventArgs { JobId = jobId, SampleId = sample.Id });
            _systemEvents.Publish(new AcquisitionStateChangedEventArgs { IsAcquiring = true });
            PublishStatus(sequence, sample);
            // For example, sequence Run1 and sample S2 give the file name Run1_S2.raw.
            sample.FileName = $"{sequence.Name}_{sample.Name}.raw";
            _experimentEvents.Publish(new InjectionFileNameChangedEventArgs { JobId = jobId, SampleId = sample.Id, FileName = sample.FileName });

            string status;
            // Null when simulation is disabled, as GlobalData.Instrument defines it.
            var instrument = _data.Instrument;
            // With no instrument or a nonzero MS error id, the sample fails at once without any
            // delay. The error id is the MS id, or UnknownError (1500) when there is no
            // instrument.
            if (instrument == null || instrument.MsErrorId != 0)
            {
                status = Failed;
                _experimentEvents.Publish(new InjectionErrorEventArgs
                    { JobId = jobId, SampleId = sample.Id, ErrorId = instrument?.MsErrorId ?? (int) ErrorIdEnum.UnknownError });
            }
            else
            {
                _experimentEvents.Publish(new InjectionAcquireStartEventArgs { JobId = jobId, SampleId = sample.Id });
                try
                {
                    // Simulates the injection by waiting StepTime milliseconds; a StepTime of 0
                    // finishes at once.
                    await Task.Delay(instrument.StepTime, token);
                    status = Acquired;
                    _experimentEvents.Publish(new InjectionAcquireEndEventArgs { JobId = jobId, SampleId = sample.Id });
                }
                catch (OperationCanceledException)
                {
                    // A cancel from StopRun or RemoveSequence puts the sample back to Pending, so
                    // it can be acquired again.
                    status = Pending;
                }
            }

            ExperimentRunStatusEventArgs runStatus;
            // The status and the run-state reset are written together under the lock, so
            // TakeNextSample never sees a half-finished injection.
            lock (_lock)
            {
                sample.Status = status;
                _runState.CurrentSequenceId = _runState.CurrentSampleId = Guid.Empty;
                _injection = null;
                // Progress covers all of the job's queued sequences. For example, sequences of 3
                // and 2 samples with 3 Acquired and 1 Failed give Completed 4 and Total 5. Removed
                // samples no longer count.
                var samples = _sequences.Where(s => s.JobId == jobId).SelectMany(s => s.Samples).ToList();
                runStatus = new ExperimentRunStatusEventArgs
                {
                    JobId = jobId, Total = samples.Count,
                    Completed = samples.Count(s => s.Status == Acquired || s.Status == Failed)
                };
            }

            // This second status publish reports the final status; the first one reported
            // Acquiring.
            PublishStatus(sequence, sample);
            _experimentEvents.Publish(new InjectionEndEventArgs { JobId = jobId, SampleId = sample.Id });
            _systemEvents.Publish(new AcquisitionStateChangedEventArgs { IsAcquiring = false });
            _experimentEvents.Publish(runStatus);
            // Posts AcquisitionCompleted when this was the sequence's last sample with work left.
            // A sample set back to Pending keeps the sequence open.
            PostIfCompleted(sequence);
        }

        /// <summary>
        /// Sends the sample's status, as read at call time, on both the experiment stream and the
        /// sequence-data stream.
        /// </summary>
        private void PublishStatus(AcquisitionSequenceInfo sequence, SampleInformationModel sample)
        {
            _experimentEvents.Publish(new InjectionStatusChangedEventArgs
                { JobId = sequence.JobId, SampleId = sample.Id, Status = sample.Status });
            _sequenceEvents.Publish(new SampleChangedEventArgs { SequenceId = sequence.Id, Sample = sample });
        }

        /// <summary>
        /// Posts "AcquisitionCompleted" to the sequence's job when no sample is left to acquire.
        /// </summary>
        private void PostIfCompleted(AcquisitionSequenceInfo sequence)
        {
            // Checks under the lock but posts to the workflow only after releasing it.
            lock (_lock)
            {
                // Any Pending or Acquiring sample means work is left; a sequence with no samples
                // counts as complete.
                if (sequence.Samples.Any(s => s.Status == Pending || s.Status == Acquiring))
                {
                    return;
                }
            }

            _runHost.PostEvent(sequence.JobId, "AcquisitionCompleted", null);
        }
    }
}
