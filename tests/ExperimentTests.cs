/*
 * Runs experiments end to end through the HTTP API of the shared service: submitting jobs, polling
 * their status and sequences, and reading hub messages. Many tests set a large StepTime so a
 * sample stays in acquisition while the test pauses, stops or removes things. Others read a job's
 * sequence to find the ids that the queue endpoints need. Shared helpers from the fixture poll
 * until a condition holds.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using static Brimerel.Xcalibur.Service.Host.Tests.ServiceFixture;

namespace Brimerel.Xcalibur.Service.Host.Tests
{
    [Collection("service")]
    public class ExperimentTests
    {
        private readonly ServiceFixture _service;

        public ExperimentTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task ExperimentRunsToCompletedWithItsSamplesAcquired()
        {
            await _service.Simulate("Devices=MS");
            await using var hub = await _service.Hub();
            // The filter skips earlier status changes and waits for the one reporting Completed.
            var jobCompleted = Next(hub, "OnJobStatusChanged", j => j.GetProperty("status").GetString() == "Completed");
            var experimentEnded = Next(hub, "OnExperimentEndEvent");

            // Submit returns the job id; the file names asserted below join the experiment name
            // and the sample name with an underscore, e.g. Exp and S1 give Exp_S1.raw.
            var jobId = await _service.Submit("Exp", "S1", "S2");
            await _service.UntilJobIs(jobId, "Completed");
            Assert.Equal(jobId, (await jobCompleted).GetProperty("jobId").GetString());
            Assert.Equal(jobId, (await experimentEnded).GetProperty("jobId").GetString());

            var sequence = await _service.Sequence(jobId);
            Assert.Equal(new[] { "Exp_S1.raw", "Exp_S2.raw" }, sequence["samples"].Select(s => (string) s["fileName"]));
            // Every sample of the finished job has to be Acquired.
            Assert.All(sequence["samples"], s => Assert.Equal("Acquired", (string) s["status"]));
            Assert.Contains((string) sequence["id"], (await _service.Get("api/queue/sequences")).Select(id => (string) id));
            Assert.Equal("Exp", (string) (await _service.Get($"api/queue/sequences/{sequence["id"]}/details"))["name"]);
            // Index 1 is the second sample, so its name is S2.
            var sample = await _service.Get($"api/queue/sequences/{sequence["id"]}/samples/{sequence["samples"][1]["id"]}");
            Assert.Equal("S2", (string) sample["name"]);

            var runStatus = await _service.Get("api/workflow/getCurrentRunStatus");
            // Both samples count as done: 2 completed of 2 in total for this job.
            Assert.Equal((jobId, 2, 2), ((string) runStatus["jobId"], (int) runStatus["completed"], (int) runStatus["total"]));
            Assert.Equal("Exp", (string) (await _service.Post("api/workflow/getExperimentByJobId", new { JobId = jobId }))["name"]);
            Assert.Contains("Exp", (await _service.Post("api/workflow/getCurrentExperiments")).Select(e => (string) e["name"]));
        }

        [Fact]
        public async Task UnknownWorkflowIsABadRequest()
        {
            // The experiment body itself is well formed, so the bad request can only come from the
            // workflow id Nope.
            var response = await _service.PostResponse("api/workflow/acquireX", new
            {
                Workflow = "Nope",
                AcqXExperiment = new { ExperimentClass = "Brimerel.Xcalibur.Common.Models.Experiment.Experiment", Name = "E", Samples = new[] { "S" } }
            });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task InjectionFailsWhileTheMsReportsAnError()
        {
            // With MS error 42 the injection fails: the error event carries 42, the job still
            // reaches Completed and the sample ends Failed instead of Acquired.
            await _service.Simulate("MsErrorId=42");
            await using var hub = await _service.Hub();
            var injectionError = Next(hub, "OnInjectionError");
            var jobId = await _service.Submit("Failing", "S1");

            Assert.Equal(42, (await injectionError).GetProperty("errorId").GetInt32());
            await _service.UntilJobIs(jobId, "Completed");
            Assert.Equal("Failed", (string) (await _service.Sequence(jobId))["samples"][0]["status"]);
        }

        [Fact]
        public async Task SampleInAcquisitionStaysAndAPendingOneIsSkipped()
        {
            // A large StepTime keeps S1 in acquisition long enough to try removing it.
            await _service.Simulate("StepTime=1000");
            var jobId = await _service.Submit("Removing", "S1", "S2");
            await Until(async () => (string) (await _service.Sequence(jobId))["samples"][0]["status"] == "Acquiring");
            var sequence = await _service.Sequence(jobId);
            string sequenceId = (string) sequence["id"], acquiring = (string) sequence["samples"][0]["id"];

            // Removing the sample being acquired answers false, while the pending S2 is removed by
            // the batch call, leaving only S1, which ends Acquired.
            var removing = await _service.Client.DeleteAsync($"api/queue/sequences/{sequenceId}/samples/{acquiring}/remove");
            Assert.False(bool.Parse(await removing.Content.ReadAsStringAsync()));
            Assert.True((bool) await _service.Post($"api/queue/sequences/{sequenceId}/samples/remove", new[] { sequence["samples"][1]["id"] }));

            await _service.UntilJobIs(jobId, "Completed");
            Assert.Equal(new[] { "Acquired" }, (await _service.Sequence(jobId))["samples"].Select(s => (string) s["status"]));
        }

        [Fact]
        public async Task PausedJobHoldsItsSamplesBackUntilResumed()
        {
            await _service.Simulate("StepTime=200");
            var jobId = await _service.Submit("Pausing", "S1", "S2", "S3");
            // Waits for the job's sequence before pausing it.
            await _service.Sequence(jobId);
            Assert.True((bool) await _service.Get($"api/workflow/pause?jobId={jobId}"));
            await _service.UntilJobIs(jobId, "Paused");
            // Once the job is Paused and nothing is acquiring, a 600 ms wait must still leave a
            // sample Pending, showing the pause holds the rest back.
            await Until(async () => (await _service.Sequence(jobId))["samples"].All(s => (string) s["status"] != "Acquiring"));

            await Task.Delay(600);
            Assert.Contains("Pending", (await _service.Sequence(jobId))["samples"].Select(s => (string) s["status"]));
            // Pausing an unknown job answers false.
            Assert.False((bool) await _service.Get("api/workflow/pause?jobId=nope"));

            Assert.True((bool) await _service.Get($"api/workflow/resume?jobId={jobId}"));
            await _service.UntilJobIs(jobId, "Completed");
        }

        [Fact]
        public async Task StopRunPutsTheInjectionInProgressBackToPending()
        {
            // A large StepTime keeps the only sample acquiring while the acquisition service is
            // stopped.
            await _service.Simulate("StepTime=5000");
            var jobId = await _service.Submit("Stopping", "S1");
            await Until(async () => (string) (await _service.Sequence(jobId))["samples"][0]["status"] == "Acquiring");

            Assert.True((bool) await _service.Get("api/workflow/stopRunExperimentAcqService"));
            // The service is already stopped, so a second stop answers false; the interrupted
            // sample then goes back to Pending.
            Assert.False((bool) await _service.Get("api/workflow/stopRunExperimentAcqService"));
            await Until(async () => (string) (await _service.Sequence(jobId))["samples"][0]["status"] == "Pending");
            Assert.Equal("Stopped", (string) (await _service.Get("api/workflow/getExperimentAcqRunStateInfo"))["state"]);

            // StepTime is shortened before restarting so the repeated injection ends soon.
            await _service.Simulate("StepTime=100");
            Assert.True((bool) await _service.Get("api/workflow/startRunExperimentAcqService"));
            await _service.UntilJobIs(jobId, "Completed");
        }

        [Fact]
        public async Task AcquisitionServicePausesAndResumes()
        {
            // These calls take no job id and change service-wide state: a second pause answers
            // false, and resume clears the paused flag again.
            Assert.True((bool) await _service.Get("api/workflow/pauseExperimentAcqService"));
            Assert.True((bool) await _service.Get("api/workflow/isPausedExperimentAcqService"));
            Assert.False((bool) await _service.Get("api/workflow/pauseExperimentAcqService"));
            Assert.True((bool) await _service.Get("api/workflow/resumeExperimentAcqService"));
            Assert.False((bool) await _service.Get("api/workflow/isPausedExperimentAcqService"));
        }

        [Fact]
        public async Task StoppedJobLosesItsSequencesAndDeletedJobIsGone()
        {
            await _service.Simulate("StepTime=5000");
            var jobId = await _service.Submit("Aborted", "S1", "S2");
            // Stopping a job still acquiring answers true; once it is Stopped, no sequence details
            // carry its job id.
            Assert.True((bool) await _service.Get($"api/workflow/stop?jobId={jobId}"));
            await _service.UntilJobIs(jobId, "Stopped");
            Assert.Empty((await _service.Post("api/queue/sequences/details")).Where(s => (string) s["jobId"] == jobId));

            // Delete removes the job, so the lookup gives null and a later stop answers false.
            Assert.True((bool) await _service.Get($"api/workflow/delete?jobId={jobId}"));
            Assert.Null(await _service.Job(jobId));
            Assert.False((bool) await _service.Get($"api/workflow/stop?jobId={jobId}"));
        }

        [Fact]
        public async Task RemovedSequenceCompletesItsJob()
        {
            await _service.Simulate("StepTime=5000");
            var jobId = await _service.Submit("Removed", "S1", "S2");
            var sequenceId = (string) (await _service.Sequence(jobId))["id"];
            // Removing the job's whole sequence while its samples wait on a large StepTime still
            // lets the job reach Completed.
            var removing = await _service.Client.DeleteAsync($"api/queue/sequences/{sequenceId}/remove");
            Assert.True(bool.Parse(await removing.Content.ReadAsStringAsync()));
            await _service.UntilJobIs(jobId, "Completed");
        }

        [Fact]
        public async Task PostedEventReachesTheJobsWorkflow()
        {
            await _service.Simulate("StepTime=5000");
            var jobId = await _service.Submit("Posted", "S1");
            // Posting AcquisitionCompleted under the job id ends the workflow's wait, so the job
            // completes without its sample being acquired first.
            Assert.True((bool) await _service.Post("api/workflow/post", new { EventName = "AcquisitionCompleted", JobId = jobId }));
            await _service.UntilJobIs(jobId, "Completed");
            // Deletes the job so it leaves the queue for later tests.
            await _service.Get($"api/workflow/delete?jobId={jobId}");
        }
    }
}
