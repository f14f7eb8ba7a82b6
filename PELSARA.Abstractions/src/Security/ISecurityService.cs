using PELSARA.Abstractions.Data;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Linq;

namespace PELSARA.Abstractions.Security
{
    public interface ISecurityService
    {
        /// <summary>
        /// The respective <see cref="ICurrentUserService"/> being used in the greater application
        /// This is used to get the current user's name prior to authentication so
        /// we can query the database for the user to retrieve its claims.
        /// </summary>
        ICurrentUserService CurrentUserService { get; set; }

        /// <summary>
        /// Returns all claims associated with a given user
        /// </summary>
        Task<IEnumerable<Claim>> GetUserClaimsAsync(long userId);

        /// <summary>
        /// Get's all the claims of a given user
        /// </summary>
        Task<IEnumerable<Claim>> GetUserClaimsAsync(string userName);

        /// <summary>
        /// Gets all claims for the current user
        /// </summary>
        IEnumerable<Claim> CurrentUserClaims { get; }


        /// <summary>
        /// Removes all entity instances that do not fall within the same data bounds
        /// as the active user claims
        /// </summary>
        IQueryable<TEntity> ApplyQuerySecurityFilters<TEntity>(IQueryable<TEntity> query) where TEntity : IAuditable;

        /// <summary>
        /// Returns 'pelsara.{Prefix}.{Model}' claim type string
        /// </summary>
        string GetEntityClaim<T>(string prefix);
        /// <summary>
        /// Returns the class name of the given type
        /// </summary>
        string GetEntityName<T>();

        /// <summary>
        /// Returns 'pelsara.r.{Model}' claim type string
        /// </summary>
        string GetClaimTypeRead<T>();

        /// <summary>
        /// Returns 'pelsara.c.{Model}' claim type string
        /// </summary>
        string GetClaimTypeCreate<T>();

        /// <summary>
        /// Returns 'pelsara.w.{Model}' claim type string
        /// </summary>
        string GetClaimTypeWrite<T>();

        /// <summary>
        /// Returns 'pelsara.d.{Model}' claim type string
        /// </summary>
        string GetClaimTypeDelete<T>();
    }
}
