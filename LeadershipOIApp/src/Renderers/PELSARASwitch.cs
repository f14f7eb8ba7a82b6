/*
 * A Switch subclass that adds nothing to the base control.
 */
namespace LeadershipOIApp.Renderers
{
    public class PELSARASwitch: Xamarin.Forms.Switch
    {
        
    }
}
