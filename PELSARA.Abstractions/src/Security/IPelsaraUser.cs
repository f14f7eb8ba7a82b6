/*
 * A user with a long Id, user name, display name and preferred locale.
 */
namespace PELSARA.Abstractions.Security
{
    public interface IPelsaraUser
    {
        long Id { get; set; }

        string UserName { get; set; }

        string DisplayName { get; set; }

        string PreferredLocale { get; set; }
    }
}
