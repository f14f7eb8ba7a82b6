using System;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="GestureBox" />, a transparent box that reports the pans made on it.
    /// </summary>
    public class GestureBox : BoxView
    {
        public event EventHandler<PanUpdatedEventArgs> Pan;

        public GestureBox()
        {
            Color = Color.Transparent;
            BackgroundColor = Color.Transparent;

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += (sender, e) => Pan?.Invoke(this, e);
            GestureRecognizers.Add(panGesture);
        }
    }
}
