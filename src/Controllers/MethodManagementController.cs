/*
 * Exposes two POST endpoints that pass a request body to the injected instrument method provider
 * and return its response, one for the method tree and one for the default method. Both log a line
 * to the console first and turn any provider exception into a 400 carrying its message.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Brimerel.Xcalibur.Common.Models.GatesheadConfiguration;
using Brimerel.Xcalibur.Service.Module.GatesheadMethod;

namespace Brimerel.Xcalibur.Service.Host.Controllers
{
    /// <summary>
    /// ApiController binds each action's complex parameter from the JSON body and answers input
    /// that fails validation with 400 before the action runs.
    /// </summary>
    [ApiController]
    [Route("api/ghcard/method")]
    public class MethodManagementController : ControllerBase
    {
        private readonly IInstrumentMethodProvider _methodProvider;

        public MethodManagementController(IInstrumentMethodProvider methodProvider)
        {
            _methodProvider = methodProvider;
        }

        [HttpPost]
        [Route("methodtree")]
        public ActionResult<MethodTreeResponse> GetMethodTree(ModeSelection userSelections)
        {
            try
            {
                Console.WriteLine("Controller: Get Method Tree");
                var result = _methodProvider.GetMethodTree(userSelections);
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("GetMethodTree- exception " + e.Message);
            }
        }

        [HttpPost]
        [Route("defaultmethod")]
        public ActionResult<DefaultMethodResponse> GetDefaultMethod(DefaultMethodSelection userSelections)
        {
            try 
            {
                Console.WriteLine("Controller: Get Default Method");
                var result = _methodProvider.GetDefaultMethodForMethodTreeResponse(userSelections);
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("GetDefaultMethodForMethodTreeResponse - exception " + e.Message);
            }
        }
    }
}
