using GarlaNia.DataSources.EntityDAO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Caching;

namespace GarlaNia.DataSources.EntityCache
{
	/// <summary>
	/// Base Entity Caching provider that keeps track of query executions and their
	/// results.
	/// </summary>
	/// <typeparam name="TEntity">The name of the entity class</typeparam>
	/// <typeparam name="TEntityDAO">The data access class that inherits from BaseEntityDAO</typeparam>
	/// <remarks>
	/// <para>This is the standard type of entity caching.</para> 
	/// <para>This works well when all you want more efficient data retrieval. You can
	/// re-assign a datasource with the same arguments and it will not redo the database operations. 
	///  If you use as TotalRowCount property, it will store that too.</para>
	/// <para>Pair it up with the OptimisticConcurrency or the NonrepeatableRead transaction modes.</para>
	/// </remarks>
	/// <seealso cref="MemorySnapshotEntityCache"/>
	public abstract class SnapshotEntityCache<TEntity, TEntityDAO> : BaseEntityCache<TEntity, TEntityDAO>
		where TEntityDAO : EntityDAO.BaseEntityDAO<TEntity>
		where TEntity : class, new()
	{
		/// <summary>
		/// Required method for adding items to the Local storage.
		/// </summary>
		/// <remarks>
		/// <para>Create the key from the pSelectArgs</para>
		/// </remarks>
		protected abstract bool AddToCache(IEnumerable<TEntity> pEntityListToCache, object pCacheQueryKey, SelectArgs pSelectArgs);
		/// <summary>
		/// Required method for retrieving items from the Local storage.
		/// </summary>
		protected abstract IEnumerable<TEntity> GetFromCache(object pCacheQueryKey);

		/// <summary>
		/// Constructor.
		/// </summary>
		public SnapshotEntityCache(BaseEntityDAO<TEntity> pEntityDAO)
			: base(pEntityDAO)
		{
		}

		/// <summary>
		/// Try to find the results from the SelectArgs in the local storage.
		/// </summary>
		/// <param name="pSelectArgs">Use the arguments to find a match in storage</param>
		public override IEnumerable<TEntity> GetForSelect(SelectArgs pSelectArgs)
		{
			// The lookup and the store must build the key the same way, or cached results will
			// never be found again.
			object lQuery = GenerateCachedQueryKey(pSelectArgs);
			IEnumerable<TEntity> lEntities = GetFromCache(lQuery);
			Snapshot lSnapshot = lEntities as Snapshot;
			if (lSnapshot != null)
				pSelectArgs.TotalRowCount = lSnapshot.TotalRowCount;
			return lEntities;
		}

		/// <summary>
		/// Determines if we should cache the results of the pEntities query.
		/// The query is identified as pSelectArgs
		/// </summary>
		public override bool SetFromSelect(IEnumerable<TEntity> pEntityListToCache, SelectArgs pSelectArgs) {
			// The key is rebuilt from the same arguments here. Select arguments changed between
			// the lookup and the store would file the results under a different key.
			object lQuery = GenerateCachedQueryKey(pSelectArgs);
			return AddToCache(new Snapshot(pEntityListToCache) { TotalRowCount = pSelectArgs.TotalRowCount }, lQuery, pSelectArgs);
		}

		/// <summary>
		/// The list stored for a query, with the TotalRowCount of its SelectArgs.
		/// </summary>
		protected class Snapshot : List<TEntity>
		{
			public Snapshot(IEnumerable<TEntity> pEntities) : base(pEntities) { }
			public int TotalRowCount { get; set; }
		}

		public override void InsertedEntity(TEntity pEntity)
		{
			// A snapshot cannot tell which cached queries hold the changed row, so any insert,
			// update or delete drops every snapshot for this entity type.
			ClearAll();
		}

		public override void UpdatedEntity(TEntity pEntity)
		{
			ClearAll();
		}

		public override void DeletedEntity(TEntity pEntity)
		{
			ClearAll();
		}

		/// <summary>
		/// Generate a key to use for this snapshot cache provider based on the SelectArgs
		/// </summary>
		public virtual object GenerateCachedQueryKey(SelectArgs pArgs)
		{
			// The key is the header plus the text form of the select arguments. Any argument that
			// is left out of CacheKey lets two different queries share one result.
			StringBuilder lSB = new StringBuilder();
			AddCachedQueryKeyHeader(lSB);
			pArgs.CacheKey(lSB);
			return lSB.ToString();
		}

		/// <summary>
		/// As the key is generated, this insert a beginning of the string value for distinguishing
		/// the item cached.
		/// </summary>
		protected virtual void AddCachedQueryKeyHeader(StringBuilder pSB)
		{
			// The trailing "|" ends the header, so a type hash such as "12" cannot act as a prefix
			// of "123" when keys are matched by prefix.
			pSB.Append(EntityTypeHash);
			pSB.Append("|");
		}

	}
}
