/*
 * Persists one object of type T as JSON under a store name that the subclass sets in EntityStore.
 * SaveAsync serializes the entity and hands it to the storage service, or deletes the stored entry
 * when given null. It logs a begin and an end entry and turns any exception into false. Load reads
 * the stored text back and returns default on any failure.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LeadershipOIApp.Core;

namespace LeadershipOIApp.DataServices
{
    public class DataServiceBase<T> where T : class
    {
        private readonly IStorageService storeService;
        private readonly ILogger logger;

        public DataServiceBase(IStorageService storageService, ILogger logger)
        {
            logger.Log(this.GetType().Name + " Created");
            this.storeService = storageService;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The subclass constructor must set this before any save or load; otherwise a null name
        /// reaches the storage service and the logs show "null".
        /// </summary>
        protected string EntityStore { get; set; }

        public async Task<bool> SaveAsync(T entity)
        {
            bool result = false;

            try
            {
                // A null entity means delete, so saving null clears the stored entry and does not
                // write "null".
                if (entity == null)
                {
                    logger.Log("Delete Persistence Begin", "EntityStore", EntityStore ?? "null");
                    result = await storeService.Delete(EntityStore);
                }
                else
                {
                    logger.Log("Save Persistence Begin", "EntityStore", EntityStore ?? "null");
                    string serializedObject = JsonConvert.SerializeObject(entity) ?? string.Empty;
                    // An empty result is only logged; the empty string is still passed to Save.
                    if (serializedObject.Length == 0)
                    {
                        logger.Log("Persistence error when serializing object " + EntityStore);
                    }
                    result = await storeService.Save(EntityStore, serializedObject);
                }
            }
            catch (Exception e)
            {
                logger.Log("Persistence " + EntityStore + " error", e);
                result = false;
            }
            // The end entry is chosen by checking the entity again, so a delete that throws logs
            // "Delete Persistence End" with FAILED.
            if (entity == null)
            {
                logger.Log("Delete Persistence End", EntityStore, result ? "SUCCEEDED" : "FAILED");
            }
            else
            {
                logger.Log("Save Persistence End", EntityStore, result ? "SUCCEEDED" : "FAILED");
            }

            return result;
        }

        public async Task<T> Load()
        {
            T result = default(T);

            try
            {
                // Missing data, JSON that cannot be read and storage failures all return null for
                // a reference T, and none of them is logged.
                result = JsonConvert.DeserializeObject<T>(await storeService.Load(EntityStore));
            }
            catch
            {
                result = default(T);
            }

            return result;
        }
    }
}
