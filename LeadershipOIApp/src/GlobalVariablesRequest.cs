/*
 * Result codes kept as strings, where "0" means success and each failure has its own negative
 * value. The failure values run without gaps from "-1000" to "-1016", covering server, name
 * resolution, GPS, connectivity and request-body errors.
 */
namespace LeadershipOIApp
{
    public class GlobalVariablesRequest
    {
        /// <summary>
        /// Because codes are strings, a check must compare text exactly, so "0" matches but "00"
        /// does not.
        /// </summary>
        public const string ERROR_CODE_JSON_SUCCESS = "0";
        public const string ERROR_CODE_JSON_RESPONSE_SERVER = "-1000";
        public const string ERROR_CODE_JSON_RESPONSE_WEBSERVICE = "-1001";
        public const string ERROR_CODE_REQUEST_NOT_INSTANTIATED = "-1002";
        public const string ERROR_CODE_REQUEST_NAME_RESOLUTION_FAILURE = "-1003";
        public const string ERROR_CODE_REQUEST_NAME_FAILED = "-1004";
        public const string ERROR_CODE_REQUEST_NO_GPS_COORD = "-1005";
        public const string ERROR_CODE_REQUEST_GPS_PERMISSION = "-1006";
        public const string ERROR_CODE_NO_INTERNET_CONNECTION = "-1007";
        public const string ERROR_CODE_NO_WIFI_CONNECTION = "-1008";
        public const string ERROR_CODE_HTTP_WRITE_BODY_WRONG_URL = "-1009";
        public const string ERROR_CODE_HTTP_WRITE_BODY_NO_REQUEST = "-1010";
        public const string ERROR_CODE_HTTP_WRITE_BODY_NO_DATA = "-1011";
        public const string ERROR_CODE_HTTP_WRITE_JSON_SERIALIZE = "-1012";
        public const string ERROR_CODE_REQUEST_GPS_NOT_INIT = "-1013";
        public const string ERROR_CODE_REQUEST_GPS_NOT_ALLOWED = "-1014";
        public const string ERROR_CODE_REQUEST_GPS_SWITCHED_OFF = "-1015";
        /// <summary>
        /// This code and ERROR_CODE_REQUEST_NO_GPS_COORD are separate values, "-1016" and "-1005",
        /// so a check for one does not match the other.
        /// </summary>
        public const string ERROR_CODE_REQUEST_NO_GPS_COORDINATES = "-1016";
    }
}
