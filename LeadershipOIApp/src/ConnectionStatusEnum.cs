/*
 * Names four connectivity states: unknown, no internet, no Wi-Fi, or OK.
 */
namespace LeadershipOIApp
{
    public enum ConnectionStatusEnum
    {
        UNKNOWN,
        NO_INTERNET,
        NO_WIFI,
        OK
    }
}
