/*
 * Holds the two floats of one scroll event, Delta and CurrentY; only the constructor can set them.
 */
using System;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="ControlScrollEventArgs" />, what IScrollAwareElement.RaiseOnScroll
    /// reports.
    /// </summary>
    public class ControlScrollEventArgs : EventArgs
    {
        public ControlScrollEventArgs(float delta, float currentY)
        {
            Delta = delta;
            CurrentY = currentY;
        }

        public float Delta { get; private set; }

        public float CurrentY { get; private set; }
    }
}
