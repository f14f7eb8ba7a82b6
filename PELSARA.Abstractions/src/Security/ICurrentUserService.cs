using System.Security.Claims;

namespace PELSARA.Abstractions.Security
{
    public interface ICurrentUserService
    {
        /// <summary>
        /// Gets the Id of the current user query by the respective ISecurityService implementation.
        /// </summary>
        long GetUserId();

        /// <summary>
        /// Holds the last known value of the temporary user id.
        /// </summary>
        long? TemporaryUserId { get; set; }

        /// <summary>
        /// Gets the given <see cref="ClaimsPrincipal"/> of the current user. 
        /// </summary>
        ClaimsPrincipal GetUser();

        /// <summary>
        /// Gets the current users preferred localization
        /// </summary>
        string GetPreferredLocale();

        [System.Obsolete("Please use correctly spelled method 'GetPreferredLocale'")]
        string GetPrefferedLocale();
    }
}
