/*
 * Single asynchronous operation that clears browser cookies.
 */
using System.Threading.Tasks;

namespace LeadershipOIApp
{
    public interface IBrowserCookiesService
    {
        Task ClearCookiesAsync();
    }
}
