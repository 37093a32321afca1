/*
 * Exposes experiment run control as an HTTP API under api/workflow, holding no state of its own
 * between requests. Each action hands its work to one of three injected services: the run
 * controller submits experiments and looks up, stops, deletes, pauses or resumes jobs by id; the
 * run host takes named events for a job; the acquisition controller reports on and drives the
 * acquisition service as a whole. POST actions read named fields from a JSON body, while GET
 * actions take any job id from the query string. Every action catches any exception and returns a
 * 400 response carrying its message.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Common.Models.Queue;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Acquisition;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.Host.Controllers
{
    [Route("api/workflow")]
    [ApiController]
    public class ExperimentWorkflowController : ControllerBase
    {
        private readonly IWorkflowRunHost _runHost;
        private readonly IRunController _runController;
        private readonly IAcquisitionController _acquisitionController;

        /// <summary>
        /// The container supplies all three services; each action uses exactly one of them.
        /// </summary>
        public ExperimentWorkflowController(IRunController runController, IWorkflowRunHost runHost, IAcquisitionController acquisitionController)
        {
            _runController = runController;
            _runHost = runHost;
            _acquisitionController = acquisitionController;
        }

        [HttpPost]
        [Route("acquireX")]
        public ActionResult<string> RunAcquireX(JObject data)
        {
            try
            {
                dynamic json = data;
                string workflow = json["Workflow"].ToObject<string>();

                // The experiment is read first as the base type only to learn its ExperimentClass,
                // which picks the concrete type to deserialize.
                Experiment experiment = json["AcqXExperiment"].ToObject<Experiment>();
                IExperiment iExperiment;

                switch (experiment.ExperimentClass)
                {
                    // Only this exact full type name re-reads the same JSON token as
                    // AcqXExperiment, so fields of the derived type are kept; any other class
                    // name, including null, falls to default and submits the base instance.
                    case "Brimerel.Xcalibur.Common.Models.Experiment.AcqXExperiment":

                        iExperiment = json["AcqXExperiment"].ToObject<AcqXExperiment>();
                        break;
                    default:

                        iExperiment = experiment;
                        break;
                }

                // The result is dynamic, so Length and Id are resolved only at run time; if the
                // result has neither, the error is caught below.
                dynamic response = _runController.SubmitExperiment(workflow, iExperiment);

                // An empty submission result yields a null id rather than an error.
                return response.Length > 0 ? response[0].Id : null;
            }
            catch (Exception e)
            {
                // A missing "Workflow" or "AcqXExperiment" field throws on ToObject and ends here;
                // unlike the other actions, this message has no prefix.
                return BadRequest(e.Message);
            }
        }


        [HttpPost]
        [Route("getCurrentExperiments")]
        public ActionResult<IExperiment[]> GetCurrentExperiments()
        {
            try
            {
                return _runController.GetCurrentExperiments();
            }
            catch (Exception e)
            {
                return BadRequest("GetCurrentExperiments - exception " + e.Message);
            }
        }

        [HttpPost]
        [Route("getCurrentJobs")]
        public ActionResult<JobItemHeader[]> GetCurrentJobs()
        {
            try
            {
                JobItemHeader[] result = _runController.GetCurrentJobs();
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("GetCurrentJobs - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("getCurrentRunStatus")]
        public ActionResult<ExperimentRunStatusEventArgs> GetCurrentRunStatus()
        {
            try
            {
                return _runController.GetCurrentRunStatus();
            }
            catch (Exception e)
            {
                return BadRequest("GetCurrentRunStatus - exception " + e.Message);
            }
        }


        [HttpPost]
        [Route("getExperimentByJobId")]
        public ActionResult<IExperiment> GetExperimentByJobId(JObject data)
        {
            try
            {
                dynamic json = data;
                // ToString rather than ToObject, so a numeric JobId token is accepted and used as
                // its text.
                string id = json["JobId"].ToString();
                // Both the id and the found experiment are written to the console on every call.
                Console.WriteLine("jobid ={0}", id);
                IExperiment experiment = _runController.GetExperimentByJobId(id);
                Console.WriteLine("Experiment = {0}", experiment);
                // The experiment is wrapped in Ok even when it is null, so a client does not get a
                // not-found status here.
                return Ok(experiment);
            }
            catch (Exception e)
            {
                return BadRequest("GetExperimentByJobId - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("stop")]
        public ActionResult<bool> StopWorkflow(string jobId)
        {
            try
            {
                bool result = _runController.StopExperiment(jobId);
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("Stop Workflow - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("delete")]
        public ActionResult<bool> DeleteWorkflow(string jobId)
        {
            try
            {
                bool result = _runController.DeleteExperiment(jobId);
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("Stop Workflow - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("pause")]
        public ActionResult<bool> PauseWorkflow(string jobId)
        {
            try
            {
                bool result = _runController.PauseExperiment(jobId);
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("Pause Workflow - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("resume")]
        public ActionResult<bool> ResumeWorkflow(string jobId)
        {
            try
            {
                return _runController.ResumeExperiment(jobId);
            }
            catch (Exception e)
            {
                return BadRequest("Resume Workflow - exception " + e.Message);
            }
        }


        [HttpPost]
        [Route("post")]
        public ActionResult<bool> PostEvent(JObject data)
        {
            try
            {
                dynamic json = data;
                string evtName = json["EventName"].ToObject<string>();
                string jobId = json["JobId"].ToObject<string>();

                _runHost.PostEvent(jobId, evtName, null);

                // True only means that PostEvent returned without throwing; it does not report
                // whether the job acted on the event.
                return true;
            }
            catch (Exception e)
            {
                return BadRequest("Post Event - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("getExperimentAcqRunStateInfo")]
        public ActionResult<RunStateModelInfo> GetExperimentAcqRunStateInfo()
        {
            try
            {
                return _acquisitionController.GetRunStateInformation();
            }
            catch (Exception e)
            {
                return BadRequest("Get Experiment AcqRunStateInfo error : " + e.Message);
            }
        }

        [HttpGet]
        [Route("isPausedExperimentAcqService")]
        public ActionResult<bool> IsPausedExperimentAcqService()
        {
            try
            {
                // Reports whether the acquisition service itself is paused, separately from any
                // workflow job paused through the pause route.
                return _acquisitionController.IsPaused();
            }
            catch (Exception e)
            {
                return BadRequest("IsPaused error : " + e.Message);
            }
        }

        [HttpGet]
        [Route("pauseExperimentAcqService")]
        public ActionResult<bool> PauseExperimentAcqService()
        {
            try
            {
                return _acquisitionController.Pause();
            }
            catch (Exception e)
            {
                return BadRequest("IsPaused error : " + e.Message);
            }
        }

        [HttpGet]
        [Route("resumeExperimentAcqService")]
        public ActionResult<bool> ResumeExperimentAcqService()
        {
            try
            {
                return _acquisitionController.ResumeExperimentAcqService();
            }
            catch (Exception e)
            {
                return BadRequest("Resume Acquisition Service - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("startRunExperimentAcqService")]
        public ActionResult<bool> StartRunExperimentAcqService()
        {
            try
            {
                // Starts a run on the acquisition service directly, without submitting a workflow;
                // the bool from the acquisition controller is returned as is.
                return _acquisitionController.StartRun();
            }
            catch (Exception e)
            {
                return BadRequest("Start run Acquisition Service - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("stopRunExperimentAcqService")]
        public ActionResult<bool> StopRunExperimentAcqService()
        {
            try
            {
                // The acquisition controller decides what its bool result means; this action only
                // passes it on or turns an exception into a 400.
                return _acquisitionController.StopRun();
            }
            catch (Exception e)
            {
                return BadRequest("Stop run Acquisition Service - exception " + e.Message);
            }
        }
    }
}
