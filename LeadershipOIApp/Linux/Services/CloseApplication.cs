using LeadershipOIApp.Services.Interfaces;

namespace LeadershipOIApp.Linux.Services
{
    /// <summary>
    /// Ends the app, as finishing the activity does on a phone.
    /// </summary>
    public class CloseApplication : ICloseApplication
    {
        public void Close()
        {
            FormsHost.Phone.Quit();
        }
    }
}
