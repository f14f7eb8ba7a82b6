/*
 * Forms Button with an extra ColorType value held in a plain field, not in a bindable property, so
 * it cannot be a binding target.
 */
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="PELSARAButton" />.
    /// </summary>
    public class PELSARAButton : Xamarin.Forms.Button
    {
        private ColorTypeEnum colorType;

        public PELSARAButton()
            : base()
        {
        }

        public ColorTypeEnum ColorType
        {
            get { return colorType; }
            set { colorType = value; }
        }
    }
}
