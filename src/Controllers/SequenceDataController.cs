/*
 * Forwards acquisition sequence queue requests to the injected acquisition controller: listing
 * queued sequence ids, reading details for one or all sequences, reading one sample, and removing
 * a sequence, one sample or several samples. Each action wraps its call in a try/catch that
 * returns 400 with the exception message. The all-details action first reads the queue listing and
 * then looks up each sequence's details in turn.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Brimerel.Xcalibur.Common.Models.SequenceData.Models;
using Brimerel.Xcalibur.Service.Contracts.Acquisition;
using Brimerel.Xcalibur.Service.Module.Acquisition.Interfaces;

namespace Brimerel.Xcalibur.Service.Host.Controllers
{
    [ApiController]
    [Route("api/queue/sequences")]
    public class SequenceDataController : ControllerBase
    {
        private readonly IAcquisitionController _acquisitionController;
        public SequenceDataController(IAcquisitionController acquisitionController)
        {
            _acquisitionController = acquisitionController;
        }

        [HttpGet]
        public async Task<ActionResult<Guid[]>> Get()
        {
            try
            {
                return await _acquisitionController.GetSequenceQueue(string.Empty);
            }
            catch (Exception ex)
            {
                return BadRequest($"Get all sequences error : {ex.Message}");
            }
        }

        [HttpPost]
        [Route("details")]
        public ActionResult<ISequenceData[]> GetAllSequenceDetails()
        {
            try
            {
                // Reading Result waits synchronously for the queue listing; if that task faults,
                // the exception caught below is an AggregateException, so the 400 body carries the
                // wrapper's message.
                var sequenceIds = _acquisitionController.GetSequenceQueue(string.Empty).Result;
                // Details are looked up one id at a time in queue order and cast to ISequenceData;
                // an empty queue gives an empty array, and one failing lookup fails the whole
                // request with no partial list returned.
                return sequenceIds.Select(id => (ISequenceData) _acquisitionController.GetSequenceDetails(id)).ToArray();
            }
            catch (Exception ex)
            {
                return BadRequest($"Get all sequence details error : {ex.Message}");
            }
        }

        /// <summary>
        /// A sequenceId segment that is not a valid Guid fails binding, and ApiController answers
        /// 400 before the action runs.
        /// </summary>
        [HttpGet]
        [Route("{sequenceId}/details")]
        public ActionResult<AcquisitionSequenceInfo> GetSequenceDetails(Guid sequenceId)
        {
            try
            {
                return _acquisitionController.GetSequenceDetails(sequenceId);
            }
            catch (Exception ex)
            {
                return BadRequest($"Get sequence details error : {ex.Message}");
            }
        }

        [HttpDelete]
        [Route("{sequenceId}/remove")]
        public async Task<ActionResult<bool>> RemoveSequence(Guid sequenceId)
        {
            try
            {
                return await _acquisitionController.RemoveSequence(sequenceId);
            }
            catch (Exception ex)
            {
                return BadRequest($"Remove sequence error : {ex.Message}");
            }
        }

        [HttpGet("{sequenceId}/samples/{sampleId}")]
        public async Task<ActionResult<SampleInformationModel>> GetSample(Guid sequenceId, Guid sampleId)
        {
            try
            {
                return await _acquisitionController.GetSampleInformation(sequenceId, sampleId); 
            }
            catch (Exception ex)
            {
                return BadRequest($"Get sample details error : {ex.Message}");
            }
        }

        [HttpDelete("{sequenceId}/samples/{sampleId}/remove")]
        public async Task<ActionResult<bool>> RemoveSample(Guid sequenceId, Guid sampleId)
        {
            try
            {
                return await _acquisitionController.RemoveSample(sequenceId, sampleId);
            }
            catch (Exception ex)
            {
                return BadRequest($"remove sample error : {ex.Message}");
            }
        }

        /// <summary>
        /// Removes several samples of one sequence in one call and returns the boolean the
        /// acquisition controller reports, as the single-sample route does.
        /// </summary>
        [HttpPost("{sequenceId}/samples/remove")]
        public async Task<ActionResult<bool>> RemoveSamples(Guid sequenceId, Guid[] sampleIds)
        {
            try 
            {
                return await _acquisitionController.RemoveSamples(sequenceId, sampleIds);
            }
            catch (Exception ex)
            {
                return BadRequest($"remove samples error : {ex.Message}");
            }
        }
    }
}
