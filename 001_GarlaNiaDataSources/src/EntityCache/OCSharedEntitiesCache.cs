using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Caching;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources.EntityCache {

  /// <summary>
  /// This adds support for the .NET 4.0 ObjectCache class, which can
  /// look like and store data based on a file system or in memory.
  /// 
  /// This class supports brute force clearing when the entity is modified.
  /// Consider a subclass that does more sophisticated clearing based on specific change 
  /// monitors.
  /// </summary>
  /// <typeparam name="TEntity"></typeparam>
  /// <typeparam name="TEntityDAO"></typeparam>
  public abstract class OCSharedEntitiesCache<TEntity,TEntityDAO> : SharedEntitiesCache<TEntity,TEntityDAO>
    where TEntity : class, new()
    where TEntityDAO : BaseEntityDAO<TEntity>
  {
    #region Constants
    /// <summary>
    /// Entity and query keys get different prefixes so brute-force clearing can tell the two kinds
    /// apart by StartsWith on the shared cache.
    /// </summary>
    protected const string cEntityCacheKeyHeader = "POCOE";
    protected const string cCachedQueryKeyHeader = "POCOQ";
    #endregion

    #region Fields

    /// <summary>
    /// Filled lazily by the ObjectCache property; read through that property rather than this
    /// field, which stays null until first use.
    /// </summary>
    protected ObjectCache fObjectCache;
    #endregion


    #region Abtract Methods
    /// <summary>
    /// You must resolve the cache you need to use as a subclass override.
    /// Return it. Its actually called once and then we keep it in the fObjectCache
    /// field.
    /// </summary>
    /// <returns></returns>
    protected abstract ObjectCache RetrieveObjectCache();

    /// <summary>
    /// Return the name of the region to use for the cache. Return
    /// null if they cache has no regions.
    /// </summary>
    /// <returns></returns>
    protected abstract string RegionName();

    #endregion

    public OCSharedEntitiesCache(BaseEntityDAO<TEntity> pEntityDAO)
      : base(pEntityDAO)
    { 
    }

    public ObjectCache ObjectCache
    {
      get
      {
        // RetrieveObjectCache runs only while the field is null, so a subclass returning null here
        // would be asked again on every access.
        if (fObjectCache == null) fObjectCache = RetrieveObjectCache();
        return fObjectCache;
      }
    }

    /// <summary>
    /// Does a brute force clear of all relevent entities and cached queries.
    /// </summary>
    public override void ClearAll()
    {
      ClearAllBruteForce();
    }

    public override bool AddToEntitiesCache(PrimaryKeyValues pPrimaryKeyValues,
      TEntity pEntity, SelectArgs pSelectArgs)
    {
      // The key carries the type hash, so equal primary keys from different entity types never
      // collide in a shared cache.
      string EntityKey = CreateEntityKey(pPrimaryKeyValues);

      CacheItem cItem = new CacheItem(EntityKey,pEntity, RegionName());
      // AddOrGetExisting keeps an entry already under this key, so a re-read entity does not
      // replace the cached one nor reset its policy.
      ObjectCache.AddOrGetExisting(cItem, CreateLocalPolicy(pSelectArgs));

      return true;
    }

/// <summary>
/// </summary>
/// <param name="pPrimaryKeyValues"></param>
/// <param name="pSelectArgs"></param>
/// <returns>The cached entity or null when it is not in the cache.</returns>
    public override TEntity GetFromEntitiesCache(PrimaryKeyValues pPrimaryKeyValues,
      SelectArgs pSelectArgs)
    {
      // Must build the key exactly as AddToEntitiesCache does, or lookups always miss.
      string EntityKey = CreateEntityKey(pPrimaryKeyValues);

      object obj = ObjectCache.Get(EntityKey, RegionName());
      if (obj != null)
      {
        // The cast relies on this key having been written only by AddToEntitiesCache with a
        // TEntity value.
        return (TEntity)obj;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Each key value is followed by "|"; with keys 5 and 7 the result is
    /// "POCOE|&lt;hash&gt;|5|7|". Values go through Append, so their ToString form decides
    /// uniqueness.
    /// </summary>
    public virtual string CreateEntityKey(PrimaryKeyValues pPrimaryKeyValues)
    {
      StringBuilder sb = new StringBuilder();
      AddEntityCacheKeyHeader(sb);
      foreach (object value in pPrimaryKeyValues)
      {
        sb.Append(value);
        sb.Append("|");
      }
      return sb.ToString();
    }

    protected virtual void AddEntityCacheKeyHeader(StringBuilder pSB)
    {
      pSB.Append(cEntityCacheKeyHeader);
      pSB.Append("|");
      pSB.Append(fEntityTypeHash);
      pSB.Append("|");
    }

    public override bool AddToQueriesCache(object pCachedQueryKey,
      CachedQuery<TEntity,TEntityDAO> pCachedQuery, SelectArgs pSelectArgs)
    {
      // The cast throws if the query key is not a string; this cache only accepts string query
      // keys.
      string CQKey = (string)pCachedQueryKey;

      CacheItem cItem = new CacheItem(CQKey, pCachedQuery, RegionName());
      // As with entities, an existing query under this key is kept and the new one is dropped.
      ObjectCache.AddOrGetExisting(cItem, CreateLocalPolicy(pSelectArgs));

      return true;
    }

    public override CachedQuery<TEntity,TEntityDAO> GetFromQueriesCache(object pCachedQueryKey,
      SelectArgs pSelectArgs)
    {
      string CQKey = (string)pCachedQueryKey;

      object obj = ObjectCache.Get(CQKey, RegionName());
      if (obj != null)
      {
        // Copies the stored row count back to the caller's SelectArgs so paging sees the total
        // without querying again.
        pSelectArgs.TotalRowCount = ((CachedQuery<TEntity,TEntityDAO>)obj).SelectArgs.TotalRowCount;
        return (CachedQuery<TEntity,TEntityDAO>)obj;
      }
      else
      {
        return null;
      }
    }

    protected override void AddCachedQueryKeyHeader(StringBuilder pSB)
    {
      pSB.Append(cCachedQueryKeyHeader);
      pSB.Append("|");
      // The "POCOQ|" prefix must come before the base header, because clearing and counting match
      // on the combined prefix.
      base.AddCachedQueryKeyHeader(pSB);
    }

    /// <summary>
    /// Clears all EntitiesRequested and CachedQuery items. Call this when the database is changed
    /// outside of what this control caches.
    /// </summary>
    /// <remarks>This works on all caches of this type of Repository/RecordType. .NET's
    /// ObjectCache does not support wildcard removal,
    /// nor to list the objects in cache. So instead we have to enumerate it
    /// and remove all matches to the header.
    /// Since this is a brute force thing, then even though the ObjectCache supports
    /// different cache instances, that doesn't matter. All requests will go
    /// the same cache.</remarks>
    public virtual void ClearAllBruteForce()
    {
      // 0 means no limit, so every entity and query entry of this type is removed.
      ClearAllBruteForce(true, true, 0);
    }

    /// <summary>
    /// Clears some or all items from the caches by brute force. This works across all
    /// instances of the cache.
    /// </summary>
    /// <param name="pFromEntityCache">true: Clear items from the entity cache. False: ignore it.</param>
    /// <param name="pFromCachedQueries">true: Clear items from the cached query cache. False: ignore it.</param>
    /// <param name="pMaximum">0 or less: clears all possible items. 1 or more: clears up to the maximum given.</param>
    public virtual void ClearAllBruteForce(bool pFromEntityCache, bool pFromCachedQueries, int pMaximum)
    {
      StringBuilder sb = new StringBuilder();
      AddEntityCacheKeyHeader(sb);
      string EntityHeader = sb.ToString();

      sb = new StringBuilder();
      AddCachedQueryKeyHeader(sb);
      string CachedQueryHeader = sb.ToString();

      // Collect all the keys for deletion and then delete them.
      // Do not delete while building a list because this is an
      // enumerated list.
      List<KeyValuePair<string, object>> cKeys = new List<KeyValuePair<string, object>>();
      // Enumerating the whole ObjectCache visits every entry of every type, so the cost grows with
      // the cache size, not with this type's share.
      foreach (KeyValuePair<string, object> value in ObjectCache)
      {
        if ((pFromEntityCache && value.Key.StartsWith(EntityHeader)) || 
          (pFromCachedQueries && value.Key.StartsWith(CachedQueryHeader)))
        {
          cKeys.Add(value);
        }
      }

      int count = 0;
      foreach (KeyValuePair<string, object> key in cKeys)
      {
        // Remove is called without RegionName, so it matches entries only when the region is null.
        ObjectCache.Remove(key.Key);
        count++;
        // With a positive maximum, removal stops after that many keys; with pMaximum 3 and 10
        // matches, 7 stay.
        if (pMaximum > 0 && count >= pMaximum)
        {
          return;
        }
      }
    }

    /// <summary>
    /// Like clearing, this scans the whole cache and counts by key prefix.
    /// </summary>
    public int CountCachedEntities()
    {
      StringBuilder sb = new StringBuilder();
      AddEntityCacheKeyHeader(sb);
      string EntityHeader = sb.ToString();

      int count = 0;
      foreach (KeyValuePair<string, object> value in ObjectCache)
      {
        if (value.Key.StartsWith(EntityHeader))
        {
          count++;
        }
      }

      return count;
    }

    public int CountCachedQueries()
    {
      StringBuilder sb = new StringBuilder();
      AddCachedQueryKeyHeader(sb);
      string Header = sb.ToString();

      int count = 0;
      foreach (KeyValuePair<string, object> value in ObjectCache)
      {
        if (value.Key.StartsWith(Header))
        {
          count++;
        }
      }

      return count;
    }
  }
}
