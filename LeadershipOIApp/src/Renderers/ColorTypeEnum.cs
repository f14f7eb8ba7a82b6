/*
 * Picks one of two named colors, Orange or Grey.
 */
namespace LeadershipOIApp.Renderers
{
    public enum ColorTypeEnum
    {
        Orange,
        Grey
    }
}
