/*
 * Checks that a fresh session signs in and shows a new user's profile page with the account on it.
 */
using FormsHost;
using Xunit;

namespace LeadershipOIApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void SignInShowsTheProfilePageOfANewUser()
        {
            using (var session = new AppSession())
            {
                session.See("SaveProfileButton");
                session.See(session.Account);
            }
        }
    }
}
