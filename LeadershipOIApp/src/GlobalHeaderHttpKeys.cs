/*
 * String constants naming HTTP headers: the standard Accept-Language and Authorization, plus
 * custom login, OS-type and app-version keys.
 */
namespace LeadershipOIApp
{
    public class GlobalHeaderHttpKeys
    {
        public const string ACCEPTLANGUAGE = "Accept-Language";
        public const string AUTHORIZATION = "Authorization";
        public const string LOGIN = "login";
        public const string OSTYPE = "os_type";
        public const string APPVERSION = "app_version";
    }
}
