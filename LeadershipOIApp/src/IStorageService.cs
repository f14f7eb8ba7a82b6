/*
 * String storage keyed by entity store name: load the text, save it, or delete it. Save and delete
 * report success as a bool.
 */
using System.Threading.Tasks;

namespace LeadershipOIApp
{
    public interface IStorageService
    {
        Task<string> Load(string entityStore);

        Task<bool> Save(string entityStore, string entities);

        Task<bool> Delete(string entityStore);
    }
}
