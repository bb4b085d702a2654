using GarlaNia.DataSources.EntityDAO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Caching;

namespace GarlaNia.DataSources.EntityCache
{
	/// <summary>
	/// Provider that stores snapshot entity data into ObjectCache.
	/// </summary>
	/// <typeparam name="TEntity"></typeparam>
	/// <typeparam name="TEntityDAO"></typeparam>
	public abstract class OCSnapshotEntityCache<TEntity, TEntityDAO> : SnapshotEntityCache<TEntity, TEntityDAO>
		where TEntityDAO : EntityDAO.BaseEntityDAO<TEntity>
		where TEntity : class, new()
	{
		/// <summary>
		/// Identify the type of items in the cached query key
		/// </summary>
		protected const string cSnapShotCacheKeyHeader = "POCOSS";

		/// <summary>
		/// The location in memory that will hold all entries.
		/// </summary>
		protected ObjectCache fObjectCache;

		/// <summary>
		/// Method to retrieve the instance of the memory cache to be used by this spec.
		/// </summary>
		protected abstract ObjectCache RetrieveObjectCache();

		/// <summary>
		/// When not null or empty, the ObjectCache items will be associated with this region. Use it to locally identify the
		/// items in the cache shared across this pool.
		/// </summary>
		protected abstract string RegionName();

		/// <summary>
		/// Constructor.
		/// </summary>
		public OCSnapshotEntityCache(BaseEntityDAO<TEntity> pEntityDAO) : base(pEntityDAO)
		{
		}

		/// <summary>
		/// Use this to return the ObjectCache instance.
		/// </summary>
		public ObjectCache ObjectCache
		{
			get
			{
				// The cache is resolved on first use and kept, so a subclass's RetrieveObjectCache
				// runs at most once per instance unless the field is reset.
				if (fObjectCache == null)
					fObjectCache = RetrieveObjectCache();
				return fObjectCache;
			}
		}

		/// <summary>
		/// Remove all cache entries that are relevant to this cache specification. This does not remove cache
		/// entries that are foreign objects.
		/// </summary>
		/// <remarks>
		/// This does a search for that information, expensive at this time
		/// </remarks>
		public override void ClearAll() {
			// We don't want to clear all entries, just ours. Since our entries have their own key
			// header (set by cSnapShotCacheKeyHeader), we can search for all keys that match that header.
			ClearAllBruteForce();
		}


		/// <summary>
		/// Add the item to the cache for fast retrieval
		/// </summary>
		/// <param name="pEntityListToCache"></param>
		/// <param name="pCacheQueryKey"></param>
		/// <param name="pSelectArgs"></param>
		protected override bool AddToCache(IEnumerable<TEntity> pEntityListToCache, object pCacheQueryKey, SelectArgs pSelectArgs) 
		{
			// The key cast assumes GenerateCachedQueryKey returns a string; an override that
			// returns another type fails here with an InvalidCastException.
			CacheItem lCacheItem = new CacheItem((string)pCacheQueryKey, pEntityListToCache, RegionName());
			// AddOrGetExisting keeps an entry that is already present, so a concurrent query with
			// the same key keeps the first stored results. It still reports true.
			ObjectCache.AddOrGetExisting(lCacheItem, CreateLocalPolicy(pSelectArgs));
			return true;
		}

		/// <summary>
		/// Look for the cached item and return it.
		/// </summary>
		protected override IEnumerable<TEntity> GetFromCache(object pCacheQueryKey)
		{
			// This must use the same region as AddToCache, or entries stored under a region are
			// never found.
			object lObj = ObjectCache.Get((string)pCacheQueryKey, RegionName());
			if (lObj != null)
				return (IEnumerable<TEntity>)lObj;
			return null;
		}

		/// <summary>
		/// Used by GenerateCacheQueryKey to inject the header identifying the item is one
		/// of our POCO snapshot caches.
		/// </summary>
		protected override void AddCachedQueryKeyHeader(StringBuilder pSB)
		{
			// The header ends up as "POCOSS|<type hash>|". Clearing matches on this full prefix,
			// so only entries of this entity type are removed.
			pSB.Append(cSnapShotCacheKeyHeader);
			pSB.Append("|");
			base.AddCachedQueryKeyHeader(pSB);
		}

		/// <summary>
		/// Do a search on all the keys in the cache, find our cache items and remove them.
		/// </summary>
		/// <remarks>
		/// This is called after an update to the entity has occurred - which clears the cache
		/// since our data is now invalid.
		/// </remarks>
		public virtual void ClearAllBruteForce() {
			ClearAllBruteForce(0);
		}
		/// <summary>
		/// Do a search on all the keys in the cache, find our cache items and remove them.
		/// </summary>
		/// <param name="pMaximum">
		/// The maximum entries to remove. if 0 or negative, remove all of them.
		/// </param>
		/// <remarks>
		/// This is called after an update to the entity has occurred - which clears the cache
		/// since our data is now invalid.
		/// </remarks>
		public virtual void ClearAllBruteForce(int pMaximum) {
			// Build our query key header. Then search through all the keys for a match.
			// We must collect up all the matching ones in a list first and then remove them
			// after, since the cache cannot change while it is being enumerated.
			StringBuilder lSB = new StringBuilder();
			// The header is built through the same virtual method as the keys, so subclass header
			// changes stay consistent with clearing.
			AddCachedQueryKeyHeader(lSB);
			string lCachedQueryKeyHeader = lSB.ToString();
			List<KeyValuePair<string, object>> lToRemove = new List<KeyValuePair<string, object>>();
			// Enumerating a MemoryCache returns a snapshot of its entries, and removal is deferred
			// to the list anyway. This walk visits every entry in the shared cache, so its cost
			// grows with the whole cache.
			foreach (KeyValuePair<string, object> lKVP in ObjectCache) {
				// StartsWith with no comparison argument is culture-sensitive. The header text is
				// plain letters, digits and "|", so it is expected to match ordinally.
				if (lKVP.Key.StartsWith(lCachedQueryKeyHeader))
					lToRemove.Add(lKVP);
			}
			// Now remove them
			int lCount = 0;
			foreach (KeyValuePair<string, object> lKVP in lToRemove) {
				// Removed from the region AddToCache stored it in.
				ObjectCache.Remove(lKVP.Key, RegionName());
				lCount++;
				// With pMaximum 3, removal stops after three entries and the rest of the snapshots
				// stay cached.
				if (pMaximum > 0 && lCount >= pMaximum)
					return;
			}
		}
	}
}
