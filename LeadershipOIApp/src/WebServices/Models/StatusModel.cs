/*
 * Response with no fields beyond PelsaraModel, carrying only its result status.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace LeadershipOIApp.WebServices.Models
{
    public class StatusModel : PelsaraModel { }
}
