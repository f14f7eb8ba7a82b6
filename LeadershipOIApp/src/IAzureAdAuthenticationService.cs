/*
 * Azure AD sign-in contract exposing the current token and its expiry. SignIn reports success as a
 * bool, and SignOut completes asynchronously.
 */
using LeadershipOIApp.WebServices.Models;
using System;
using System.Threading.Tasks;

namespace LeadershipOIApp
{
    public interface IAzureAdAuthenticationService
    {
        string Token { get; }

        DateTimeOffset ExpiresOn { get; }

        Task<bool> SignIn();

        Task SignOut();
    }
}
