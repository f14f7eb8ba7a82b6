/*
 * BoxView whose Background is a LinearGradientBrush, rebuilt from the Start and End bindable
 * properties each time either of them changes.
 */
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="GradientBox" />, a box filled from Start at the top to End at the
    /// bottom.
    /// </summary>
    public class GradientBox : BoxView
    {
        public static readonly BindableProperty StartProperty =
            BindableProperty.Create(nameof(Start), typeof(Color), typeof(GradientBox), Color.Transparent, propertyChanged: OnColorChanged);

        public static readonly BindableProperty EndProperty =
            BindableProperty.Create(nameof(End), typeof(Color), typeof(GradientBox), Color.Transparent, propertyChanged: OnColorChanged);

        public GradientBox()
        {
            // Both colours default to Transparent, so a new box draws nothing visible until Start
            // or End is set. The constructor still sets Background so that it is never left unset.
            UpdateBackground();
        }

        public Color Start
        {
            get { return (Color)this.GetValue(StartProperty); }
            set { this.SetValue(StartProperty, value); }
        }

        public Color End
        {
            get { return (Color)this.GetValue(EndProperty); }
            set { this.SetValue(EndProperty, value); }
        }

        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((GradientBox)bindable).UpdateBackground();
        }

        private void UpdateBackground()
        {
            // Points (0,0) and (0,1) are relative to the box, so the gradient runs top to bottom
            // at any size. Each change replaces the whole brush.
            Background = new LinearGradientBrush(
                new GradientStopCollection { new GradientStop(Start, 0), new GradientStop(End, 1) },
                new Point(0, 0),
                new Point(0, 1));
        }
    }
}
