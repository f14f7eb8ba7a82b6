/*
 * Web service status block; PelsaraModel reads error_code and error_message from it.
 */
namespace LeadershipOIApp
{
    public class JsonStatus
    {
        public string error_code { get; set; }
        public string error_title { get; set; }
        public string error_message { get; set; }
    }
}
