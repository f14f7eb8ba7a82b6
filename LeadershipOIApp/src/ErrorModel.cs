/*
 * App-side error details, held by a PelsaraModel as its Error.
 */
namespace LeadershipOIApp
{
    public class ErrorModel
    {
        public string ErrorCode { get; set; }
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
    }
}
