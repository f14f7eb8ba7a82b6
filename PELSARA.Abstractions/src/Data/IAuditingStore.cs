/*
 * Exposes a single read-write switch for whether auditing is enabled.
 */
namespace PELSARA.Abstractions.Data
{
    public interface IAuditingStore
    {
        bool IsAuditingEnabled {get;set;}
    }
}
