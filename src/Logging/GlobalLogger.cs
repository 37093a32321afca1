/*
 * Holds the one ILogger that Startup.Configure hands in once the logger factory exists; GetLogger
 * returns null until then.
 */
namespace Brimerel.Xcalibur.Service.Host.Logging
{
    using Microsoft.Extensions.Logging;

    using Brimerel.Xcalibur.Service.Contracts;

    class GlobalLogger : IGlobalLogger
    {
        private ILogger _logger;

        internal void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        public ILogger GetLogger()
        {
            return _logger;
        }
    }
}
