/*
 * Contract whose Initialize starts the audit trail, as AuditTrailManager implements it.
 */
namespace Brimerel.Xcalibur.Service.Contracts.Auditing
{
    public interface IAuditTrailManager
    {
        void Initialize();
    }
}
