/*
 * Exposes a single read-write IsActive flag for implementing types.
 */
namespace PELSARA.Abstractions.Data
{
    public interface ISoftDelete
    {
        bool IsActive { get; set; }
    }
}
