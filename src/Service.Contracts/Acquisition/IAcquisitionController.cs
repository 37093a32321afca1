using System;
using System.Threading.Tasks;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Constants;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Models;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.SequenceData.Models;

namespace Brimerel.Xcalibur.Service.Contracts.Acquisition
{
    /// <summary>
    /// The acquisition queue, its run control and the instrument's devices.
    /// </summary>
    public interface IAcquisitionController
    {
        /// <summary>
        /// Queues the samples as one acquisition sequence of the job and returns its id.
        /// </summary>
        Guid AddSequence(string jobId, string name, string[] samples);

        /// <summary>
        /// The ids of the job's sequences in queue order; an empty job id gives all.
        /// </summary>
        Task<Guid[]> GetSequenceQueue(string jobId);

        AcquisitionSequenceInfo GetSequenceDetails(Guid sequenceId);

        Task<bool> RemoveSequence(Guid sequenceId);

        Task<SampleInformationModel> GetSampleInformation(Guid sequenceId, Guid sampleId);

        Task<bool> RemoveSample(Guid sequenceId, Guid sampleId);

        Task<bool> RemoveSamples(Guid sequenceId, Guid[] sampleIds);

        bool IsAcquisitionQueueBusy();

        RunStateModelInfo GetRunStateInformation();

        bool IsPaused();

        bool Pause();

        bool ResumeExperimentAcqService();

        bool StartRun();

        bool StopRun();

        SystemInfo GetSystemInformation();

        /// <summary>
        /// The status of the named device; an empty name gives all.
        /// </summary>
        DeviceDetailStatus[] GetAllDevicesStatus(string deviceName);

        void SetAllDevicesOperationMode(DeviceOperatingModeEnum mode);

        void SetDeviceOperatingMode(string deviceName, DeviceOperatingModeEnum mode);
    }
}
