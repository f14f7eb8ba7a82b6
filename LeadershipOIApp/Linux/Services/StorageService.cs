using System;
using System.IO;
using System.Threading.Tasks;

namespace LeadershipOIApp.Linux.Services
{
    /// <summary>
    /// Each entity store is one file in the app's data folder.
    /// </summary>
    public class StorageService : IStorageService
    {
        public static string DataFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        private static string GetPath(string entityStore) => Path.Combine(DataFolder, entityStore);

        public async Task<string> Load(string entityStore)
        {
            // Yields to the main loop first, as a phone's storage does, so the screen updates meanwhile.
            await Task.Yield();
            var path = GetPath(entityStore);
            return File.Exists(path) ? await File.ReadAllTextAsync(path) : null;
        }

        public async Task<bool> Save(string entityStore, string entities)
        {
            await File.WriteAllTextAsync(GetPath(entityStore), entities);
            return true;
        }

        public Task<bool> Delete(string entityStore)
        {
            var path = GetPath(entityStore);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return Task.FromResult(true);
        }
    }
}
