using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Web;
using System.Web.Caching;
using System.Runtime.Caching;
using GarlaNia.DataSources.EntityDAO;
using GarlaNia.DataSources.EntityCache;

namespace GarlaNia.DataSources.EntityCache {
   /// <summary>
   /// Caches entities using the ASP.NET Cache which is in the System.Web namespace. 
   /// </summary>
   /// <typeparam name="TEntity">The Entity's class</typeparam>
   /// <typeparam name="TEntityDAO"></typeparam>
   public abstract class AspNetCacheSharedEntitiesCache <TEntity,TEntityDAO> : SharedEntitiesCache<TEntity, TEntityDAO> where TEntity : class,new() where TEntityDAO : BaseEntityDAO<TEntity> {

      public AspNetCacheSharedEntitiesCache(BaseEntityDAO<TEntity> pEntityDAO) : base(pEntityDAO) { }

      public string FileDependencyName { get; set; }

      #region Entity Cache
      /// <summary>
      /// In ms, the duration that a cached item should be remain in the cache. 
      /// 
      /// This is for an in memory cache.
      /// </summary>
      public uint MaxEntryAge = 30 * 60 * 1000; // 30 minutes

      /// <summary>
      /// Web.Config token that points to the xml file that contains the entity data to use as a start up cache.
      /// Stored as it in case you need to know the source of the cache.
      /// </summary>
      public string WebConfigPathForXMLFile;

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
      }
      #endregion

      #region Add Cache Items
      /// <summary>
      /// If the cache already has an item with the same key, it will get overwritten.
      /// </summary>
      /// <param name="pPrimaryKeyValues"></param>
      /// <param name="pEntity"></param>
      /// <returns></returns>
      public override bool AddToEntitiesCache (PrimaryKeyValues pPrimaryKeyValues, TEntity pEntity, SelectArgs pSelectArgs) {
         var vCacheKey = this.GenerateCacheKey(pPrimaryKeyValues);
         // Insert replaces any existing entry. Entries expire a fixed MaxEntryAge after being
         // stored, which is 30 minutes by default, and reads do not extend it.
         HttpRuntime.Cache.Insert(vCacheKey, pEntity, createDependency(), DateTime.Now.Add(TimeSpan.FromMilliseconds(this.MaxEntryAge)), System.Web.Caching.Cache.NoSlidingExpiration);
            
         return true;
      }

      public override bool AddToQueriesCache (object pCachedQueryKey, CachedQuery<TEntity, TEntityDAO> pCachedQuery, SelectArgs pSelectArgs) {
         HttpRuntime.Cache.Insert((string)pCachedQueryKey, pCachedQuery, createDependency(), DateTime.Now.Add(TimeSpan.FromMilliseconds(this.MaxEntryAge)), System.Web.Caching.Cache.NoSlidingExpiration);
         return true;
      }

      protected override void Dispose (bool disposing) {
         base.Dispose(disposing);

         if (disposing) {
            // no additional objects to dispose
         }
      }

      private CacheDependency createDependency () {
         // With no file name the entries have no dependency and expire only by age.
         if (string.IsNullOrEmpty(this.FileDependencyName)) return null;
         return new CacheDependency(this.FileDependencyName);
      }
      #endregion


      #region Caching Actuals
      public override TEntity GetFromEntitiesCache(PrimaryKeyValues pPrimaryKeyValues, SelectArgs pSelectArgs) {
         string vCacheKey = this.GenerateCacheKey(pPrimaryKeyValues);
         return HttpRuntime.Cache.Get(vCacheKey) as TEntity;   // result can be null and up to the caller to handle.
      }
      /// <summary>
      /// Returns the cached query stored under pCachedQueryKey.
      /// </summary>
      /// <param name="pCachedQueryKey">Results of GenerateCachedQueryKey</param>
      /// <param name="pSelectArgs"></param>
      /// <returns>null if it can't process the query from the cache.</returns>
      public override CachedQuery<TEntity, TEntityDAO> GetFromQueriesCache(object pCachedQueryKey, SelectArgs pSelectArgs) {
         string vCachedQueryKey = (string)pCachedQueryKey;
         CachedQuery<TEntity, TEntityDAO> vCachedQuery = HttpRuntime.Cache.Get(vCachedQueryKey) as CachedQuery<TEntity, TEntityDAO>;
         if (vCachedQuery != null) pSelectArgs.TotalRowCount = vCachedQuery.SelectArgs.TotalRowCount;
         return vCachedQuery;
      }
     

      public override void ClearAll() {
         // Removes by the type-hash prefix, which also matches the query keys built by
         // AddCachedQueryKeyHeader. Keys are collected first, because removing entries while
         // enumerating the cache is not allowed.
         string vPrefix = this.EntityTypeHash.ToString();
         List<string> vCacheKeys = new List<string>();
         foreach (DictionaryEntry vCacheEntry in HttpRuntime.Cache) {
            if (vCacheEntry.Key.ToString().StartsWith(vPrefix))
               vCacheKeys.Add((string)vCacheEntry.Key);
         }
         foreach (string vCacheKey in vCacheKeys) {
            HttpRuntime.Cache.Remove(vCacheKey);
         }

      }
      #endregion


   }
}
