/*
 * Holds the JSON answer for one picture fetched from the API: a status string and the picture's
 * bytes, filled by deserialization.
 */
using LeadershipOIApp.Core;
using LeadershipOIApp.Localized;
using LeadershipOIApp.Models;
using LeadershipOIApp.Services.Interfaces;
using LeadershipOIApp.WebServices.Models;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LeadershipOIApp.WebServices.Requests
{
    public class GetPictureResponse
    {
        public string Status { get; set; }
        public byte[] Content { get; set; }
    }
}
