using System;
using LeadershipOIApp.Services.Interfaces;

namespace LeadershipOIApp.Linux.Services
{
    /// <summary>
    /// As on Android, there is no tracking prompt: tracking counts as authorized.
    /// </summary>
    public class TrackingAuthorization : ITrackingAuthorization
    {
        public bool TrackingIsAuthorized { get; private set; }

        public void RequestAuthorization(Action<bool> callback)
        {
            OnAuthorized();
            callback(TrackingIsAuthorized);
        }

        public void OnAuthorized()
        {
            TrackingIsAuthorized = true;
        }
    }
}
