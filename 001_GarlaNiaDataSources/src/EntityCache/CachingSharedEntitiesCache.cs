using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Web;
using System.Runtime.Caching;
using GarlaNia.DataSources.EntityDAO;
using GarlaNia.DataSources.EntityCache;

namespace GarlaNia.DataSources.EntityCache {
   /// <summary>
   /// Caches entities using the System.Runtime.Caching.MemoryCache, shared by all instances.
   /// </summary>
   /// <typeparam name="TEntity">The Entity's class</typeparam>
   /// <typeparam name="TEntityDAO"></typeparam>
   public abstract class CachingSharedEntitiesCache<TEntity, TEntityDAO> : SharedEntitiesCache<TEntity, TEntityDAO> where TEntity : class, new() where TEntityDAO : BaseEntityDAO<TEntity> {

      public CachingSharedEntitiesCache(BaseEntityDAO<TEntity> pEntityDAO)
         : base(pEntityDAO) {
      }

      #region General Cache
      /// <summary>
      /// The static MemoryCache is shared by every entity type and instance in the AppDomain.
      /// </summary>
      public static MemoryCache SharedCache = new MemoryCache("SharedEntityCache", (System.Collections.Specialized.NameValueCollection)null);

      MemoryCache fCache;
      public MemoryCache EntityCache {
         get {
            if (fCache == null)
               fCache = SharedCache;
            return fCache;
         }

      }


      #endregion

      #region Entity Cache

      /// <summary>
      /// Web.Config token that points to the xml file that contains the entity data to use as a start up cache.
      /// </summary>
      public string WebConfigPathForXMLFile;

      /// <summary>
      /// In ms, the duration that a cached item should be remain in the cache. 
      /// 
      /// This is for an in memory cache.
      /// </summary>
      public uint MaxEntryAge = 0;

      /// <summary>
      /// Provides a way to turn off caching. This is useful when using the outdated LINQ-to-SQL interface.
      /// </summary>
      public bool DisableCaching = false;

      /// <summary>
      /// Inspects the entity columns and configures the cache accordingly. It does a basic job.
      /// You might have to get more specific for your situation.
      /// 
      /// You can extend this method to configure your subclass to taste and supply it with different
      /// values.
      /// </summary>
      public virtual void ConfigureForEntity() {
         if (fEntityDescriptor.DoesNotHaveSets) {
            DisableCaching = true;
            return;
         }

         // MaxEntryAge is in ms; entries are kept 30 minutes, as AspNetCacheSharedEntitiesCache keeps them.
         MaxEntryAge = 30 * 60 * 1000;
      }
      #endregion

      #region Add Cache Items
      /// <summary>
      /// If the cache already has an item with the same key, the existing item is kept.
      /// </summary>
      /// <param name="pPrimaryKeyValues"></param>
      /// <param name="pEntity"></param>
      /// <returns></returns>
      public override bool AddToEntitiesCache(PrimaryKeyValues pPrimaryKeyValues, TEntity pEntity, SelectArgs pSelectArgs) {
         var vCacheKey = this.GenerateCacheKey(pPrimaryKeyValues);
         // AddOrGetExisting keeps the earlier entity, so a newer instance under the same key is
         // not stored until the old one is removed.
         EntityCache.AddOrGetExisting(vCacheKey, pEntity, new CacheItemPolicy() {AbsoluteExpiration = DateTimeOffset.Now.Add(TimeSpan.FromMilliseconds(this.MaxEntryAge)), RemovedCallback=this.EntryRemovedCallback });   // ignores whatevers already there
         return true;
      }

      public override bool AddToQueriesCache (object pCachedQueryKey, CachedQuery<TEntity, TEntityDAO> pCachedQuery, SelectArgs pSelectArgs) {
         // If a query is already stored under this key, the new instance is discarded while
         // SetFromSelect still fills it, so those rows never reach the cache.
         EntityCache.AddOrGetExisting((string)pCachedQueryKey, pCachedQuery, new CacheItemPolicy() {AbsoluteExpiration = DateTimeOffset.Now.Add(TimeSpan.FromMilliseconds(this.MaxEntryAge)), RemovedCallback=this.EntryRemovedCallback });   // ignores whatevers already there
         return true;
      }

      protected override void Dispose(bool disposing) {
         base.Dispose(disposing);

         if (disposing) {
            // Only the reference is dropped. The shared cache is never disposed here.
            this.fCache = null;    // the shared cache is not owned by this instance
         }
      }
      #endregion


      #region Caching Actuals
      /// <summary>
      /// Returns the cached query stored under pCachedQueryKey.
      /// </summary>
      /// <param name="pCachedQueryKey">Results of GenerateCachedQueryKey</param>
      /// <param name="pSelectArgs"></param>
      /// <returns>null if it can't process the query from the cache.</returns>
      public override CachedQuery<TEntity, TEntityDAO> GetFromQueriesCache(object pCachedQueryKey, SelectArgs pSelectArgs) {
         // The direct cast throws if a different type is stored under this key.
         CachedQuery<TEntity, TEntityDAO> vCachedQuery = (CachedQuery<TEntity, TEntityDAO>)EntityCache.Get((string)pCachedQueryKey);
         if (vCachedQuery == null) return null;
         pSelectArgs.TotalRowCount = vCachedQuery.SelectArgs.TotalRowCount;
         return vCachedQuery;
      }
      /// <summary>
      /// Looks up the entity in the cache and returns it.
      /// </summary>
      /// <param name="pPrimaryKeyValues"></param>
      /// <returns>Null if the entity hasn't been cached</returns>
      public override TEntity GetFromEntitiesCache(PrimaryKeyValues pPrimaryKeyValues, SelectArgs pSelectArgs) {
         var vCacheKey = this.GenerateCacheKey(pPrimaryKeyValues);
         return this.EntityCache.Get(vCacheKey) as TEntity;   // result can be null and up to the caller to handle.
      }

      /// <summary>
      /// Clears the whole cache.
      /// </summary>
      public override void ClearAll() {
         // Snapshots all keys of the shared cache and removes them, which clears entries for every
         // entity type, not only this one.
         string[] vCacheKeys = this.EntityCache.Select(kvp => kvp.Key).ToArray();
         foreach (string vCacheKey in vCacheKeys) { 
            this.EntityCache.Remove(vCacheKey);
         }

      }
      #endregion

      #region Maintenance
      /// <summary>
      /// Informative hook that can be customized by the subclass.
      /// For example, it can be used to log entity query performance that is cached, so you know how often it might need updating.
      /// </summary>
      /// <param name="pDataContext"></param>
      public virtual void OnContextClosed(object pDataContext) { }

      /// <summary>
      /// Informative hook that can be customized by the subclass, called by the MemoryCache when an
      /// entity or query of this cache is removed or expires.
      /// </summary>
      /// <param name="pArguments"></param>
      protected virtual void EntryRemovedCallback(CacheEntryRemovedArguments pArguments) { }

      #endregion

   }
}
