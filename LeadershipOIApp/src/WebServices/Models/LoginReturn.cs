/*
 * A server answer model that adds a user profile to what PelsaraModel carries.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.Helpers;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Models;
using LeadershipOIApp.Services.Interfaces;

namespace LeadershipOIApp.WebServices.Models
{
    public class LoginReturn : PelsaraModel
    {
        public ProfileModel user { get; set; }
    }
}
