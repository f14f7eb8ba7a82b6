/*
 * ListView subclass. FlagChanged is a bindable bool that defaults to false and can be bound.
 * IsReloadable is a plain auto-property with no change notification, so bindings cannot target it.
 */
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="PELSARAListView" />.
    /// </summary>
    public class PELSARAListView : Xamarin.Forms.ListView
    {
        public static readonly BindableProperty FlagChangedProperty =
       BindableProperty.Create(
           nameof(FlagChanged), typeof(bool), typeof(PELSARAListView), default(bool));

        public bool IsReloadable { get; set; }

        public bool FlagChanged
        {
            get
            {
                return (bool)this.GetValue(FlagChangedProperty);
            }
            set
            {
                this.SetValue(FlagChangedProperty, value);
            }
        }

        public PELSARAListView()
            : base()
        {
        }

    }
}
