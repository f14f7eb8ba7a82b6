using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="PELSARAEditor" />.
    /// </summary>
    public class PELSARAEditor : Xamarin.Forms.Editor
    {
        public PELSARAEditor()
        {
        }
    }
}
