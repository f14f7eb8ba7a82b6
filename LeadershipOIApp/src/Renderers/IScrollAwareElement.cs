/*
 * Element that publishes scroll start, stop and progress events. The Raise methods let outside
 * code fire them, and RaiseOnScroll takes a delta and the current Y position.
 */
using System;

namespace LeadershipOIApp.Renderers
{
    public interface IScrollAwareElement
    {
        event EventHandler OnStartScroll;
        event EventHandler OnStopScroll;
        event EventHandler<ControlScrollEventArgs> OnScroll;

        void RaiseOnScroll(float delta, float currentY);
        void RaiseOnStartScroll();
        void RaiseOnStopScroll();
    }
}
