/*
 * Names the four HTTP verbs POST, GET, PUT and DELETE.
 */
namespace LeadershipOIApp
{
    public enum MethodsEnum
    {
        POST,
        GET,
        PUT,
        DELETE
    }
}
