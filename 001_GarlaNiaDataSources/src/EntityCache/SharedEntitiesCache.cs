using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using GarlaNia.DataSources.EntityDAO;
using GarlaNia.DataSources.EntityCache;
using GarlaNia.DataSources.Descriptors;

namespace GarlaNia.DataSources.EntityCache {
   /// <summary>
   /// This implements CachedQuery caching for any DataContext.  
   /// 
   /// The "Shared" nomenclature references the idea that entities can be cached across 
   /// queries, so that caching can be shared across different query strategies, 
   /// instead of storing the results of each query.
   /// 
   /// This one is the base class for those that can cache entities by key, have a defined maximum number of entities to cache, provide 
   /// a maximum number of items to query to mark the cache as valid, a maximum  duration used to mark the cache as valid, and can 
   /// query only missing entities by key.
   /// 
   /// Note on the query cache:
   ///   Queries are managed by key with mapping to groups of primary keys that are cached in the entity cache. It must search the entity cache
   ///   for each primary key and assemble the queried entity. There might not be an entity in the cache.
   /// </summary>
   /// <typeparam name="TEntity">The Entity's class</typeparam>
   /// <typeparam name="TEntityDAO"></typeparam>
   public abstract class SharedEntitiesCache<TEntity, TEntityDAO> : BaseEntityCache<TEntity, TEntityDAO> where TEntity : class, new() where TEntityDAO : BaseEntityDAO<TEntity> {

      /// <summary>
      /// The primary keys are required because every cached entity is looked up by its key values.
      /// An entity class with no primary keys fails at construction.
      /// </summary>
      public SharedEntitiesCache(BaseEntityDAO<TEntity> pEntityDAO) : base(pEntityDAO) {
         fPrimaryKeyColumnDescriptors = this.fEntityDescriptor.AllPrimaryKeys();
         if (fPrimaryKeyColumnDescriptors.Count == 0) throw new ArgumentException("Cannot cache entity class [" + this.fEntityDescriptor.EntityType.FullName + "] because it does not supply any primary keys.");
      }

      protected ColumnDescriptors fPrimaryKeyColumnDescriptors;
      public ColumnDescriptors PrimaryKeyColumnDescriptors { get { return fPrimaryKeyColumnDescriptors; } }


      #region Cache Management
      int fRetrieveMissingLimit = 5;
      /// <summary>
      /// Once a query has missing items within its results, this also tells it how far it will look ahead to include 
      /// other data in the results.
      /// </summary>
      public int RetrieveMissingLimit {
         get { return fRetrieveMissingLimit; }
         set {
            // Zero is allowed. The look-ahead in CachedQuery still stops after its first miss.
            if (value < 0) throw new ArgumentException("Value must be 0 or higher.");
            fRetrieveMissingLimit = value; 
         }
      }

      /// <summary>
      /// Generates primary keys, stores them within a custom PrimaryKeyValues and stores it into a collection within the CachedQuery. 
      /// The primary keys are stored in the same order as the query results.
      /// Then, it calls the customized method, AddToEntitiesCache storing each entity in the Entities cache. 
      /// This makes them accessible by primary key and query.
      /// </summary>
      /// <param name="pEntityListToCache">The list of queried data, results from a query like LoadALL, or SQLQuery</param>
      /// <param name="pSelectArgs">Required</param>
      /// <returns></returns>
      public override bool SetFromSelect (IEnumerable<TEntity> pEntityListToCache, SelectArgs pSelectArgs) {
         // construct the name of the query. 
         object vQueryKey = GenerateCachedQueryKey(pSelectArgs);
         // A query that is already cached gets CreateFromList appended again. The keys are added
         // after any existing ones, and their indexes are not reset.
         CachedQuery<TEntity, TEntityDAO> vCachedQuery = GetFromQueriesCache(vQueryKey, pSelectArgs);
         if (vCachedQuery == null) {
            // The query is stored in the cache before it is filled, so a concurrent reader can see
            // it while it is still empty.
            vCachedQuery = new CachedQuery<TEntity, TEntityDAO>(pSelectArgs, this);
            AddToQueriesCache(vQueryKey, vCachedQuery, pSelectArgs);
         }

         // for each, store
         vCachedQuery.CreateFromList(pEntityListToCache);
         // Always returns true, whether or not anything was stored.
         return true;
      }

      /// <summary>
      /// Call GetCachedQuery to get a previously cached query's results that match the selectArgs.
      /// Used by GetForSelect retrieves results from the cache using the name of the query and selectArgs filter/paging. This generates
      /// a list of primary keys reflecting the selectArgs. Then it calls the customized GetFromEntitiesCache once for each primary entity
      /// retrieving an item.
      ///
      /// In most cases, a query cache manages a range of items, like a table or page. When the previous query results were stored,
      /// it didn't necessarily cache everything in that range. This implementation makes a best guess effort to store it. But when it
      /// runs into a missing key in the cache, RetrieveMissingLimit takes effect. If the selectArgs specified to 
      /// retrieve the entire resultset, the query is rejected (meaning this returns null). Otherwise, since its likely
      /// sorting the pages, it keeps checking each key to see if they are in the cache, and including into the results. If they
      /// aren't, it repeats up until RetrieveMissingLimit is reached. If it doesn't reach RetrievedMissingLimit, and is still missing
      /// items at the end, its still valid.
      /// 
      /// If its missing nulls, it will try to find the data. Once it finds the data, its the right start the set. When it runs out
      /// of data, that overflow has to get sent to the next start index.
      ///  
      /// </summary>
      /// <param name="pSelectArgs"></param>
      /// <returns>Will be null if the query isn't cached</returns>
      public override IEnumerable<TEntity> GetForSelect(SelectArgs pSelectArgs) {
         // construct the name of the query. 
         object vQueryKey = GenerateCachedQueryKey(pSelectArgs);
         // Uses the same key generation as SetFromSelect. Any change to GenerateCachedQueryKey or
         // CacheKey must keep both sides matching, or every lookup misses.
         CachedQuery<TEntity, TEntityDAO> vCachedQuery = GetFromQueriesCache(vQueryKey, pSelectArgs);
         if (vCachedQuery == null) {
            return null;
         }

         return vCachedQuery.GetCachedQuery(pSelectArgs);
      }

      
      #endregion


      #region Abstract Items
      /// <summary>
      /// Customized by the subclass.
      /// 
      /// This expects that the provided pSelectArgs is the identical selectArgs array.
      /// Call GenerateCacheQueryKey to get that value. The caching object below 
      /// needs the entire set for StartRowIndex and MaxRows, as well as sort which affects the values
      /// 
      /// Note: MUST BE THREAD SAFE for all calls.
      /// </summary>
      /// <param name="pPrimaryKeyValues"></param>
      /// <param name="pEntity"></param>
      /// <param name="pSelectArgs"></param>
      /// <returns></returns>
      public abstract bool AddToEntitiesCache(PrimaryKeyValues pPrimaryKeyValues, TEntity pEntity, SelectArgs pSelectArgs);

      /// <summary>
      /// Customized by the subclass.
      /// 
      /// This expects that the provided pSelectArgs is the identical selectArgs array.
      /// Call GenerateCacheQueryKey to get that value. 
      /// 
      /// This works for a query that has several pages of results. Each page normally does a single OnGetItems call.
      /// Caching the pages requires they were cached with the same filter and sort.  
      /// 
      /// Note: MUST BE THREAD SAFE for all calls.
      /// </summary>
      /// <param name="pPrimaryKeyValues"></param>
      /// <param name="pSelectArgs"></param>
      /// <returns></returns>
      public abstract TEntity GetFromEntitiesCache(PrimaryKeyValues pPrimaryKeyValues, SelectArgs pSelectArgs);

      /// <summary>
      /// Customized by the subclass.
      /// 
      /// Expects that the pCachedQuery has already been primed with data from CreateFromList
      /// 
      /// Note: MUST BE THREAD SAFE for all calls.
      /// </summary>
      /// <param name="pCachedQueryKey"></param>
      /// <param name="pCachedQuery"></param>
      /// <param name="pSelectArgs"></param>
      /// <returns></returns>
      public abstract bool AddToQueriesCache (object pCachedQueryKey,  CachedQuery<TEntity, TEntityDAO> pCachedQuery, SelectArgs pSelectArgs);

      /// <summary>
      /// Customized by the subclass.
      /// 
      /// Retrieves the previously stored query, storing the filtered, sorted set of PrimaryKeyValue data.
      /// Then it calls the entity query cache with each of those keys using GetFromEntitiesCache.
      /// 
      /// This is a good method to customize for the SelectMode LoadAll if you also cache the full resultset, since you have
      /// all the data ready and can store it just in time; the CachedQuery needs its MaxRecordsPerCache setting to be set
      /// to the row count and its StartRowIndex set to 0.
      /// 
      /// Note: MUST BE THREAD SAFE for all calls.
      /// </summary>
      /// <param name="pCachedQueryKey"></param>
      /// <returns></returns>
      public abstract CachedQuery<TEntity, TEntityDAO> GetFromQueriesCache(object pCachedQueryKey, SelectArgs pSelectArgs);

      #endregion

      #region Generate Query Keys
      /// <summary>
      /// Used by both GetForSelect and SetFromSelect, this provides the consistent name for the title of query results data. 
      /// Its a char separated string of common properties from the SelectArgs. It includes:
      /// -TypeEntityName (this prevents collisions when two different classes are sharing a single entity cache)
      /// -SortBy
      /// -FilterExpression
      /// -FilterParametersKey
      /// -MaxRows <-- when absent from the selectArgs query, its usually null and means to query the resultset itself to be set as the query. 
      /// -AllowUnsafeSQL
      /// 
      /// The cached query value puts the primary keys into the same order as the results.  It doesn't need to store the SelectArgs information.
      /// </summary>
      /// <param name="pSelectArgs"></param>
      /// <returns></returns>
      public virtual object GenerateCachedQueryKey (SelectArgs pSelectArgs) {
         // The key begins with the entity type hash so that ClearAll in the subclasses can find
         // this type's entries by prefix.
         StringBuilder vSB = new StringBuilder();
         this.AddCachedQueryKeyHeader(vSB);
         pSelectArgs.CacheKey(vSB);
         return vSB.ToString();
      }

      protected virtual void AddCachedQueryKeyHeader (StringBuilder pSB) {
         // The separator stops the type hash from running into the SelectArgs part of the key.
         pSB.Append(EntityTypeHash);
         pSB.Append("|");
      }

      /// <summary>
      /// The key of one entity in the entities cache: the entity type hash, then each primary key
      /// value, each followed by "|", e.g. "&lt;hash&gt;|E|5|7|". It starts like the query keys, so
      /// ClearAll can remove both by the type hash prefix.
      /// </summary>
      /// <param name="pPrimaryKeyValues"></param>
      /// <returns></returns>
      public virtual string GenerateCacheKey (PrimaryKeyValues pPrimaryKeyValues) {
         StringBuilder vSB = new StringBuilder();
         vSB.Append(EntityTypeHash);
         vSB.Append("|E|");
         foreach (object vValue in pPrimaryKeyValues) {
            vSB.Append(vValue);
            vSB.Append("|");
         }
         return vSB.ToString();
      }
      
      #endregion
      #region Implement Entity Changes
      /// <summary>
      /// Any insert, update or delete clears every cached query and entity for the type, because a
      /// cached query cannot tell which results a change affects.
      /// </summary>
      public override void InsertedEntity(TEntity pEntity) {
         ClearAll();
      }
      public override void UpdatedEntity(TEntity pEntity) {
         ClearAll();
      }
      public override void DeletedEntity(TEntity pEntity) {
         ClearAll();
      }
      #endregion

      /// <summary>
      /// Releases what a subclass holds. This class holds nothing to release.
      /// </summary>
      protected virtual void Dispose (bool disposing) {
      }

   }

}
