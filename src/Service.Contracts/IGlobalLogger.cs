/*
 * Supplies the logger; AuditTrailManager treats a null result as no logging.
 */
using Microsoft.Extensions.Logging;

namespace Brimerel.Xcalibur.Service.Contracts
{
    public interface IGlobalLogger
    {
        ILogger GetLogger();
    }
}
