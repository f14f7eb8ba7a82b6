/*
 * Links one user Id to one role Id.
 */
namespace PELSARA.Abstractions.Security
{
    public interface IPelsaraUserRole
    {
        long UserId { get; set; }
        long RoleId { get; set; }
    }
}
