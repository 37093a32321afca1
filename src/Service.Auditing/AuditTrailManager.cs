/*
 * Subscribes to the run monitor's experiment events and logs each event as an information entry,
 * with the argument's type name and its JSON form. Nothing is logged until Initialize is called.
 * When GetLogger returns null, the event is dropped without any error.
 */
using System;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Auditing;

namespace Brimerel.Xcalibur.Service.Auditing
{
    /// <summary>
    /// Writes every experiment event to the log.
    /// </summary>
    public class AuditTrailManager : IAuditTrailManager
    {
        private readonly IExperimentRunMonitor _monitor;
        private readonly IGlobalLogger _logger;

        public AuditTrailManager(IExperimentRunMonitor monitor, IGlobalLogger logger)
        {
            _monitor = monitor;
            _logger = logger;
        }

        public void Initialize()
        {
            _monitor.ExperimentEvents.Subscribe(args => _logger.GetLogger()?.LogInformation(
                "Audit trail: {Event} {Details}", args.GetType().Name, JsonConvert.SerializeObject(args)));
        }
    }
}
