/*
 * Requests tracking permission through a bool callback, exposes the current authorization state,
 * and offers an OnAuthorized hook.
 */
using System;

namespace LeadershipOIApp.Services.Interfaces
{
    public interface ITrackingAuthorization
    {
        void RequestAuthorization(Action<bool> callback);

        bool TrackingIsAuthorized { get; }
    
    void OnAuthorized();
    }
}
