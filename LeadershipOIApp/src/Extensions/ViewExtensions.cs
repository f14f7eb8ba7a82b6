using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LeadershipOIApp.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Animates from one colour to another, handing each step's colour to the callback. The
        /// task gives true when the animation was cancelled, as the other Forms animations do.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            Func<double, Color> transform = (t) =>
                Color.FromRgba(fromColor.R + (t * (toColor.R - fromColor.R)),
                               fromColor.G + (t * (toColor.G - fromColor.G)),
                               fromColor.B + (t * (toColor.B - fromColor.B)),
                               fromColor.A + (t * (toColor.A - fromColor.A)));

            var taskCompletionSource = new TaskCompletionSource<bool>();

            // A new ColorTo on the same element replaces the running one, which ends as cancelled.
            self.Animate("ColorTo", transform, callback, 16, length, easing ?? Easing.Linear, (v, cancelled) => taskCompletionSource.TrySetResult(cancelled));

            return taskCompletionSource.Task;
        }
    }
}
