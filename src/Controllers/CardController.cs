/*
 * Exposes HTTP endpoints under api/ghcard for reading card status and details, running emitter
 * optimization and equilibration, validating methods, and driving method-download and manual
 * zip-based template-update sessions. Every action hands its work to one of four injected services
 * and returns that result directly. Failures are turned into 400 responses. The card endpoints put
 * a plain message string in the 400 body, while the method and equilibration endpoints pass an
 * XcsIdException that carries an error id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Brimerel.Xcalibur.Common.Models.Exceptions;
using Brimerel.Xcalibur.Common.Models.GatesheadConfiguration;
using Brimerel.Xcalibur.Common.Models.GhCard;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Model;
using Brimerel.Xcalibur.Service.Module.GatesheadMethod;
using Brimerel.Xcalibur.Service.Module.GatesheadMethod.MethodManual;
using Brimerel.Xcalibur.Service.Module.ViExtension.Clients;

namespace Brimerel.Xcalibur.Service.Host.Controllers
{
    /// <summary>
    /// [ApiController] makes invalid model binding return 400 before an action body runs. It also
    /// reads complex parameters such as JObject and GhCardOptimizationSettings from the request
    /// body, while simple ones come from the route or query string.
    /// </summary>
    [ApiController]
    [Route("api/ghcard")]
    public class CardController : ControllerBase
    {
        /// <summary>
        /// These four services are the controller's only state. _ghCardsInfo serves the card,
        /// optimization, configuration and equilibration calls, _methodProvider only default-method
        /// validation, _methodDownloadSession the download-session endpoints, and
        /// _methodManualSession the zip-based manual flow.
        /// </summary>
        private readonly IGhCardsInfo _ghCardsInfo;
        private readonly IInstrumentMethodProvider _methodProvider;
        private readonly IMethodDownloadSession _methodDownloadSession;
        private readonly IMethodManualSession _methodManualSession;

        /// <summary>
        /// The ASP.NET Core container supplies the services. Controllers are created per request by
        /// default, so anything that must survive between calls, such as a running download
        /// session, has to live in these services.
        /// </summary>
        public CardController(IGhCardsInfo ghCardsInfo,
            IInstrumentMethodProvider methodProvider,
            IMethodDownloadSession methodDownloadSession,
            IMethodManualSession methodManualSession)
        {
            _ghCardsInfo = ghCardsInfo;
            _methodProvider = methodProvider;
            _methodDownloadSession = methodDownloadSession;
            _methodManualSession = methodManualSession;
        }
 
        /// <summary>
        /// Returns the map from card key to status as 200 through ActionResult's implicit
        /// conversion. The logging loop dereferences each value, so a null entry or a null map
        /// throws inside the try and turns the whole response into a 400 even though the data was
        /// fetched.
        /// </summary>
        [HttpGet]
        [Route("status")]
        public ActionResult<Dictionary<string, GhCardStatus>> GetCardStatus()
        {
            try
            {
                var result = _ghCardsInfo.GetAllCardStatus();
                Console.WriteLine("CardController: card count=" + result.Keys.Count);
                foreach (var card in result.Values)
                {
                    Console.WriteLine("CardController:GetCardStatus() card=" + card.Location + ", status=" +
                                      card.IsCardInserted + ", isOptimized="  
                                      + card.IsOptimized + ", errorId=" + card.MsErrorId );
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while logging, becomes a 400 whose body is a
                // plain string built from ex.Message. This differs from the XcsIdException bodies
                // returned by the method endpoints below.
                return BadRequest("CardStatus - exception " + ex.Message);
            }
        }
		 
        /// <summary>
        /// The single-card variant is routed by the extra path segment, and cardId is passed
        /// through unchecked. If GetCardStatus returns null instead of throwing, the interpolated
        /// log line dereferences it and the caller receives a 400 carrying the
        /// NullReferenceException message.
        /// </summary>
        [HttpGet]
        [Route("status/{cardId}")]
        public ActionResult<GhCardStatus> GetCardStatus(string cardId)
        {
            try
            {
 
                var result = _ghCardsInfo.GetCardStatus(cardId);
                Console.WriteLine($"CardController:GetCardStatus() card= {result.Location}, status={result.IsCardInserted}, isOptimized={result.IsOptimized}, errorId={result.MsErrorId}" );
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("CardStatus - exception " + e.Message);
            }
        }
        
        [HttpGet]
        [Route("details/{cardId}")]
        public ActionResult<GhCardDetails> GetCardDetails(string cardId)
        {
            try
            {
                // The second argument is fixed at false here, so HTTP callers cannot choose it.
                var result = _ghCardsInfo.GetCardDetails(cardId, false);
                // The log reads result.Status, so details without a Status object end in the 400
                // branch rather than being returned.
                Console.WriteLine("CardController:GetCardDetails(): card=" + result.Status.Location + ", status=" +
                                  result.Status.IsCardInserted);                
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("GetCardStatus - exception " + e.Message);
            }
        }  

        [HttpGet]
        [Route("details")]
        public ActionResult<Dictionary<string, GhCardDetails>> GetAllCardDetails()
        {
            try
            {
                // Returns details for all cards in one map. Like the status list, one bad entry
                // during logging fails the whole request.
                var result = _ghCardsInfo.GetAllCardDetails();
                foreach (var details in result.Values)
                {
                    Console.WriteLine("CardController:GetCardDetails(): card=" + details.Status.Location + ", status=" +
                                      details.Status.IsCardInserted);
                }
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("GetCardStatus - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("anyInserted")]
        public ActionResult<bool> AnyCardInserted()
        {
            try
            {
                Console.WriteLine("Controller: any card inserted");
                // A false answer comes back as 200 with false, while a failure comes back as 400,
                // so clients must check the status code rather than read a false value as an
                // error.
                var result = _ghCardsInfo.IsAnyCardInserted();
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("AnyCardInserted - exception " + e.Message);
            }
        }
        /// <summary>
        /// cardId comes from the route and settings from the JSON body. The bool returned by
        /// StartEmitterOptimization is forwarded unchanged as the 200 body.
        /// </summary>
        [HttpPost]
        [Route("emitter/optimization/{cardId}/start")]
        public ActionResult<bool> StartEmitterOptimization(string cardId, GhCardOptimizationSettings settings)
        {
            try
            {
                Console.WriteLine("Controller: start emitter optimization");
                var result = _ghCardsInfo.StartEmitterOptimization(cardId, settings);
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("StartEmitterOptimization - exception " + e.Message);
            }
        }  
        /// <summary>
        /// Cancellation is a GET with no body. Calling it again simply calls CancelOptimization
        /// again, so whether repeats are harmless depends on that service.
        /// </summary>
        [HttpGet]
        [Route("emitter/optimization/{cardId}/cancel")]
        public ActionResult<bool> CancelOptimization(string cardId)
        {
            try
            {
                Console.WriteLine("Controller: cancel optimization");
                
                var result = _ghCardsInfo.CancelOptimization(cardId);
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("CancelOptimization - exception " + e.Message);
            }
        }

        [HttpGet]
        [Route("configuration")]
        public ActionResult<GatesheadConfigurationResponse> GetGhCardConfiguration()
        {
            try
            {
                Console.WriteLine("Controller: Get Gateshead Configuration");
                
                // As with details, the argument is fixed at false for this endpoint.
                var result = _ghCardsInfo.GetGhConfiguration(false);
                return result;
            }
            catch (Exception e)
            {
                return BadRequest("GetGhConfiguration - exception " + e.Message);
            }
        }
        /// <summary>
        /// This is the only action that uses _methodProvider. The array of method names is
        /// forwarded unchanged and the validation response is returned as 200.
        /// </summary>
        [HttpPost]
        [Route("method/validation")]
        public ActionResult<DefaultMethodValidationResponse> ValidateDefaultMethod(string[] defaultInstrumentMethods)
        {
            try
            {
                Console.WriteLine("Controller: validate Default Method");
                
                var result = _methodProvider.ValidateDefaultMethod(defaultInstrumentMethods);
               return result;
            }
            catch (Exception e)
            {
                return BadRequest("ValidateDefaultMethod - exception " + e.Message);
            }
        }
        /// <summary>
        /// Expects a JSON body with a SelectedPairs property mapping string keys to
        /// GhMatchedMethodTemplate objects. If that property is absent, data["SelectedPairs"] is
        /// null, calling ToObject throws NullReferenceException, and the request ends as
        /// UnknownError. On success the string from StartDownloadSession is the 200 body.
        /// </summary>
        [HttpPost]
        [Route("method/download/start")]
        public async Task<ActionResult<string>> StartMethodDownload(JObject data)
        {
            try
            {
                Console.WriteLine("Controller: start method download");
                var selectedPairs 
                    = data["SelectedPairs"].ToObject<Dictionary<string, GhMatchedMethodTemplate>>();
                
                var result = await _methodDownloadSession.StartDownloadSession(selectedPairs);
                return result;
            }
            
            catch (XcsIdException e)
            {
                // An XcsIdException already carries its own error id, so it is returned unchanged.
                // This catch must stay ahead of the generic one, and C# refuses to compile a more
                // general catch placed before it.
                return BadRequest(e);
            }
            catch (HttpRequestException hre)
            {
                // HttpRequestException from the session's outbound calls is wrapped with
                // DefaultMethodSetRequestError, keeping hre as the inner exception. The error id,
                // not the message prefix, is what separates transport failures from other errors.
                var e = new XcsIdException((int) ErrorIdEnum.DefaultMethodSetRequestError,
                    "GetDetectedMatchedLatestTemplate - exception " + hre.Message, hre);
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped as UnknownError with the original exception as
                // inner. The same three-way mapping repeats in every download-session action
                // below.
                var e = new XcsIdException((int) ErrorIdEnum.UnknownError,
                    "StartMethodDownload - exception " + ex.Message, ex);
                return BadRequest(e);
            }
        }        
        [HttpGet]
        [Route("method/download/status")]
        public async Task<ActionResult<GhMethodDownloadSessionStatus>> GetMethodDownloadStatus()
        {
            try
            {
                Console.WriteLine("Controller: get method download status");
                // Awaited so that exceptions thrown by GetStatus surface inside this try and get
                // mapped rather than escaping as an unhandled 500.
                var result = await _methodDownloadSession.GetStatus();
                return result;
            }
            
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (HttpRequestException hre)
            {
                var e = new XcsIdException((int) ErrorIdEnum.DefaultMethodSetRequestError,
                    "GetDetectedMatchedLatestTemplate - exception " + hre.Message, hre);
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException((int) ErrorIdEnum.UnknownError,
                    "GetMethodDownloadStatus - exception " + ex.Message, ex);
                return BadRequest(e);
            }
        }        
        
        /// <summary>
        /// There is no {sessionId} in the route, so sessionId binds from the query string. On
        /// success EmptyResult gives a 200 with no body.
        /// </summary>
        [HttpGet]
        [Route("method/download/cancel")]
        public async Task<ActionResult> CancelMethodDownload(string sessionId)
        {
            try
            {
                Console.WriteLine("Controller: cancel method download session");
                 await _methodDownloadSession.CancelDownloadSession(sessionId);
                return new EmptyResult();
            }
                        
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (HttpRequestException hre)
            {
                var e = new XcsIdException((int) ErrorIdEnum.DefaultMethodSetRequestError,
                    "GetDetectedMatchedLatestTemplate - exception " + hre.Message, hre);
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException((int) ErrorIdEnum.UnknownError,
                    "CancelMethodDownload - exception " + ex.Message, ex);
                return BadRequest(e);
            }
        }
        
        [HttpGet]
        [Route("method/download/retry")]
        public async Task<ActionResult> RetryMethodDownload(string sessionId)
        {
            try
            {
                Console.WriteLine("Controller: Retry error download session");
                // Follows the same shape as cancel. The session id from the query is forwarded
                // unchanged, and only the status code tells success from failure.
                await _methodDownloadSession.RetryDownloadSession(sessionId);
                return new EmptyResult();
            }
                        
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (HttpRequestException hre)
            {
                var e = new XcsIdException((int) ErrorIdEnum.DefaultMethodSetRequestError,
                    "GetDetectedMatchedLatestTemplate - exception " + hre.Message, hre);
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException((int) ErrorIdEnum.UnknownError,
                    "RetryMethodDownload - exception " + ex.Message, ex);
                return BadRequest(e);
            }
        }        
        
        /// <summary>
        /// demo binds from the query string as an int. A non-numeric value fails binding, and under
        /// [ApiController] that returns 400 before SetDemoScenario is called.
        /// </summary>
        [HttpGet]
        [Route("method/download/demo")]
        public async Task<ActionResult> DemoMethodDownload(int demo)
        {
            try
            {
                Console.WriteLine("Controller: set demo scenario");
                await _methodDownloadSession.SetDemoScenario(demo);
                return new EmptyResult();
            }
                        
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (HttpRequestException hre)
            {
                var e = new XcsIdException((int) ErrorIdEnum.DefaultMethodSetRequestError,
                    "GetDetectedMatchedLatestTemplate - exception " + hre.Message, hre);
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException((int) ErrorIdEnum.UnknownError,
                    "DemoMethodDownload - exception " + ex.Message, ex);
                return BadRequest(e);
            }
        }        
                
        /// <summary>
        /// Takes no input and returns the session's map of detected matches keyed by string, which
        /// has the same shape that StartMethodDownload expects back inside SelectedPairs.
        /// </summary>
        [HttpGet]
        [Route("method/download/templates/latest/detected")]
        public async Task<ActionResult<Dictionary<string, GhMatchedMethodTemplate>>> GetDetectedMatchedLatestTemplate(
            )
        {
            try
            {
                Console.WriteLine("Controller: get the detected matched latest template methods");
                var result = await _methodDownloadSession.GetDetectedMatchedLatestTemplate();
                return result;
            }
            
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (HttpRequestException hre)
            {
                var e = new XcsIdException((int) ErrorIdEnum.DefaultMethodSetRequestError,
                    "GetDetectedMatchedLatestTemplate - exception " + hre.Message, hre);
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException((int) ErrorIdEnum.UnknownError,
                    "GetDetectedMatchedLatestTemplate - exception " + ex.Message, ex);
                return BadRequest(e);
            }
        }      

        /// <summary>
        /// zipFileName comes from the query string. There is no HttpRequestException branch, so
        /// every failure other than XcsIdException is reported as MethodManualZipNotFoundError,
        /// whatever its real cause.
        /// </summary>
        [HttpGet]
        [Route("method/download/manual/templates/latest/detected")]
        public async Task<ActionResult<Dictionary<string, GhMatchedMethodTemplate>>> GetMatchedLatestTemplates(
            string zipFileName)
        {
            try
            {
                Console.WriteLine("Controller: get the matched template methods from a zip file");
                var result = await _methodManualSession.GetMatchedLatestTemplates(zipFileName);
                return result;
            }
            
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException((int) ErrorIdEnum.MethodManualZipNotFoundError,
                    "GetDetectedMatchedLatestTemplate - exception " + ex.Message, ex);
                return BadRequest(e);
            }
        }    
        
        /// <summary>
        /// Uses the same SelectedPairs body shape as StartMethodDownload but returns Ok() with no
        /// body. A missing SelectedPairs property also ends up reported as
        /// MethodManualZipNotFoundError.
        /// </summary>
        [HttpPost]
        [Route("method/download/manual/Start")]
        public async Task<ActionResult> StartLatestTemplatesUpdate(JObject data)
        {
            try
            {
                Console.WriteLine("Controller: start the unpacked method manual update");

                var selectedPairs
                    = data["SelectedPairs"].ToObject<Dictionary<string, GhMatchedMethodTemplate>>();
                await _methodManualSession.StartLatestTemplatesUpdate(selectedPairs);
                return Ok();
            }            
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException((int) ErrorIdEnum.MethodManualZipNotFoundError,
                    "GetDetectedMatchedLatestTemplate - exception " + ex.Message, ex);
                return BadRequest(e);
            }
        }   
        
        /// <summary>
        /// cardId comes from the route and method from the query string. XcsIdException passes
        /// through, and any other failure is wrapped as InvalidMethodError.
        /// </summary>
        [HttpPost]
        [Route("equilibrate/{cardId}/method/validation")]
        public async Task<ActionResult<GhMethodValidationResponse>> ValidateEquilibrateMethod(string cardId, string method)
        {
            try
            {
                var result = await _ghCardsInfo.ValidateEquilibrateMethod(cardId, method);
                return result;
            }            
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException((int) ErrorIdEnum.InvalidMethodError,
                    "ValidateEquilibrateMethod - exception " + ex.Message, ex);
                return BadRequest(e);            }
        }            
        
        [HttpPost]
        [Route("equilibrate/{cardId}/start")]
        public async Task<ActionResult<bool>> StartEquilibration(string cardId, string method)
        {
            try
            {
                var result = await _ghCardsInfo.StartEquilibration(cardId, method);
                return result;
            }            
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one wraps generic failures with a literal
                // numeric id instead of an ErrorIdEnum member.
                var e = new XcsIdException(1505,
                    "StartEquilibration - exception " + ex.Message, ex);
                return BadRequest(e);            }
        }           
        /// <summary>
        /// Stop takes only the route cardId. Generic failures are likewise wrapped with a literal
        /// id, distinct from the one StartEquilibration uses, so clients can tell the two failures
        /// apart.
        /// </summary>
        [HttpPost]
        [Route("equilibrate/{cardId}/stop")]
        public async Task<ActionResult<bool>> StopEquilibration(string cardId)
        {
            try
            {
                var result = await _ghCardsInfo.StopEquilibration(cardId);
                return result;
            }            
            catch (XcsIdException e)
            {
                return BadRequest(e);
            }
            catch (Exception ex)
            {
                var e = new XcsIdException(1504,
                    "StopEquilibration - exception " + ex.Message, ex);
                return BadRequest(e);            }
        }   
    }
}
