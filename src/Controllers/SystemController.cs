/*
 * Serves system-level endpoints: acquisition busy status in an obsolete and a current shape, a
 * health check, system information, per-device status, device operating modes, and the shared
 * simulation options. The acquisition actions forward to the injected acquisition controller and
 * map any exception to a 400 with its message, while the simulation action writes to the injected
 * GlobalData instance. The class carries no ApiController attribute, so parameters bind by MVC's
 * default rules and invalid input reaches the action instead of drawing an automatic 400.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Constants;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Models;
using Brimerel.Xcalibur.Common.Models.Global;
using Brimerel.Xcalibur.Service.Contracts.Acquisition;

namespace Brimerel.Xcalibur.Service.Host.Controllers
{
    [Route("api/system")]
    public class SystemController : ControllerBase
    {
        /// <summary>
        /// Shared GlobalData injected at construction; within this class only SetSimulation writes
        /// to it, by replacing its Options.
        /// </summary>
        private GlobalData GlobalData { get; }
        private readonly IAcquisitionController _acquisitionController;
        public SystemController(IAcquisitionController acquisitionController, GlobalData data)
        {
            _acquisitionController = acquisitionController;
            GlobalData = data;
        }

        [HttpGet]
        [Route("acquisition/status")]
        [Obsolete]
        public ActionResult<StatusStruct> GetStatus_Old()
        {
            try
            {
                // Reports the same busy flag as GetStatus but in the older StatusStruct shape, and
                // also logs it to the console.
                bool systemAcquisitionStatus = _acquisitionController.IsAcquisitionQueueBusy();
                Console.WriteLine("SystemController: Status =" + systemAcquisitionStatus);
                return new StatusStruct {IsBusy = systemAcquisitionStatus};
            }
            catch (Exception e)
            {
                return BadRequest("SystemAcquisitionStatus - exception " + e.Message);
            }
            
        }

        [HttpGet]
        [Route("healthCheck")]
        public ActionResult<bool> GetHealthCheck()
        {
            try
            {
                // Answering true only shows that the host receives and routes requests; no device
                // or acquisition state is consulted.
                return true;
            }
            catch (Exception e)
            {
                return BadRequest("Xcalibur service health check - exception " + e.Message);
            }
        }

        /// <summary>
        /// Gets the detail system information
        /// </summary>
        [HttpGet]
        public ActionResult<SystemInfo> Get()
        {
            try
            {
                return Ok(_acquisitionController.GetSystemInformation());
            }
            catch (Exception ex)
            {
                return BadRequest($"Get system information error : {ex.Message}");
            }
        }

        [HttpGet]
        [Route("status")]
        public ActionResult<SystemStatus> GetStatus()
        {
            try
            {
                // IsBusyAcquiring reflects only whether the acquisition queue is busy; no other
                // field of SystemStatus is set here.
                bool systemAcquisitionStatus = _acquisitionController.IsAcquisitionQueueBusy();
                return new SystemStatus
                {
                    IsBusyAcquiring = systemAcquisitionStatus
                };
            }
            catch (Exception e)
            {
                return BadRequest($"Get system status error : {e.Message}");
            }
        }

        [HttpGet]
        [Route("devices/status")]
        public ActionResult<DeviceDetailStatus[]> GetAllDeviceStatus()
        {
            try
            {
                return Ok(_acquisitionController.GetAllDevicesStatus(string.Empty));
            }
            catch (Exception ex)
            {
                return BadRequest($"Get all device status error : {ex.Message}");
            }
        }

        /// <summary>
        /// Sets all devices operating mode
        /// <param name="mode"> operating mode</param>
        /// </summary>
        [HttpPost]
        [Route("devices/operatingMode")]
        public ActionResult SetAllDevicesOperatingMode(DeviceOperatingModeEnum mode)
        {
            try
            {
                _acquisitionController.SetAllDevicesOperationMode(mode);
                return Ok();
            }
            catch (Exception ex)
            {
                return BadRequest($"Set all device operating mode error : {ex.Message}");
            }
        }

        /// <summary>
        /// Sets target device operating mode
        /// <param name="deviceName">the target device name</param>
        /// <param name="mode"> operating mode</param>
        /// </summary>
        [HttpPost]
        [Route("devices/{deviceName}/operatingMode")]
        public ActionResult SetDeviceOperatingMode(string deviceName, DeviceOperatingModeEnum mode)
        {
            try
            {
                // deviceName comes from the route segment and is passed on as given; how an
                // unknown name is handled rests with the acquisition controller, and any exception
                // it throws becomes a 400.
                _acquisitionController.SetDeviceOperatingMode(deviceName, mode);
                return Ok();
            }
            catch (Exception ex)
            {
                return BadRequest($"set device operating mode error : {ex.Message}");
            }
        }

        /// <summary>
        /// Replaces the whole shared options object rather than merging into it; every consumer of
        /// the GlobalData instance then sees the new values. The options come from a JSON body when
        /// the request has one, else from the query.
        /// </summary>
        [HttpPost]
        [Route("simulate")]
        public ActionResult SetSimulation(SimulateOptions options, [FromBody] SimulateOptions body = null)
        {
            try
            {
                // When no body is sent or it fails to bind, body is null and the query-bound
                // options are stored instead; a body that binds always takes precedence over query
                // values.
                GlobalData.Options = body ?? options;
                return Ok();
            }
            catch (Exception ex)
            {
                return BadRequest($"Set simulation options error: {ex.Message}");
            }
        }
    }
}
