using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.EntityDAO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Globalization;

namespace GarlaNia.DataSources.EntityCache
{
	/// <summary>
	/// The base abstract class for entity caching. When you want to implement a new kind of entity cache, inherit from this.
	/// </summary>
	/// <typeparam name="TEntity">The kind of entity class</typeparam>
	/// <typeparam name="TEntityDAO">The class implementing BaseEntityDAO.</typeparam>
	/// <remarks>
	/// Entity Caching is one of two types: snapshot caching or shared entities. Inherit from the descendent classes
	/// rather than this class.
	/// </remarks>
	/// <seealso cref="SnapshotEntityCache"/>
	/// <seealso href="ASPNETEDF_IEntityCache.htm">Adding your own Entity Cache Provider</seealso>
	public abstract class BaseEntityCache<TEntity, TEntityDAO> : IEntityCache<TEntity>
		where TEntityDAO : EntityDAO.BaseEntityDAO<TEntity>
		where TEntity : class, new()
	{
		private BaseEntityDAO<TEntity> fEntityDAO;
		/// <summary>
		///  Descriptor for the entity class.
		/// </summary>
		protected BaseEntityDescriptor fEntityDescriptor;
		/// <summary>
		/// Hash code of the entity's type.
		/// </summary>
		protected string fEntityTypeHash;
		/// <summary>
		/// Hash code of the DataContext's type.
		/// </summary>
		protected string fDataContextTypeHash;


		/// <summary>
		/// Abstract method: Given the select argumentes, return the matching records already placed in memory. Null means no matching
		/// data has been retrieved.
		/// </summary>
		/// <param name="pSelectArgs">
		/// The select arguments including the where clause
		/// </param>
		/// <remarks>
		/// <para>Use the pSelectArgs to help you determine the query return. Use CompareParameters to compare the pSelectArgs with 
		/// what you have retrieved and cached. If they match, return those results.</para>
		/// <para>If there is No match, you should return null. This will cause the EntityDAO class to re-execute the query.</para>
		/// <para>Return an empty enumeration (not null), if the earlier results did not match</para>
		/// </remarks>
		/// <seealso cref="MemorySnapshotEntityCache"/>
		public abstract IEnumerable<TEntity> GetForSelect(SelectArgs pSelectArgs);
		/// <summary>
		/// Abstract Memory: After executing the select, it tells the entity cache provider to 
		/// store the results.
		/// </summary>
		/// <param name="pEntityListToCache">Results from the entity database operation.</param>
		/// <param name="pSelectArgs">The select arguments.</param>
		/// <returns>Provide a True value if you inserted them</returns>
		/// <remarks>
		/// <para>Store the SelectArgs and the results. Use it to compare future execution with GetForSelect above.</para>
		/// <para>Return false if you choose not to insert them.</para>
		/// </remarks>
		/// <seealso cref="MemorySnapshotEntityCache"/>
		public abstract bool SetFromSelect(IEnumerable<TEntity> pEntityListToCache, SelectArgs pSelectArgs);

		/// <summary>
		/// Abstract method: called by the EntityDAO when the Insert method is called.
		/// </summary>
		public abstract void InsertedEntity(TEntity pEntity);
		/// <summary>
		/// Abstract method: called by the EntityDAO when the Update method is called.
		/// </summary>
		public abstract void UpdatedEntity(TEntity pEntity);
		/// <summary>
		/// Abstract method: called by the EntityDAO when the Delete method is called.
		/// </summary>
		public abstract void DeletedEntity(TEntity pEntity);
		/// <summary>
		/// Abstract method: Called by BaseEntityDAO to remove all entries that are related to the DAO.
		/// </summary>
		public abstract void ClearAll();

		/// <summary>
		/// Create the entity cache provider and register your DAO with it.
		/// </summary>
		/// <param name="pEntityDAO">
		/// REQUIRED: This should be the instance the Entity cache is associated 
		/// with.
		/// </param>
		public BaseEntityCache(BaseEntityDAO<TEntity> pEntityDAO) {
			// The DAO must already be fully constructed, because its entity descriptor is read
			// right away and must not be null.
			fEntityDAO = pEntityDAO;
			fEntityDescriptor = pEntityDAO.GetEntityDescriptor();
			// The key header is built from this hash, so two entity types share cache keys only if
			// their type hash codes collide. Invariant culture keeps the text the same on every
			// thread.
			fEntityTypeHash = fEntityDescriptor.EntityType.GetHashCode().ToString(CultureInfo.InvariantCulture);
			// A DAO made from a data context instance or type always sets DataContextType, but the
			// check leaves the hash null instead of throwing if it is missing.
			if (pEntityDAO.DataContextType != null)
				fDataContextTypeHash = pEntityDAO.DataContextType.GetHashCode().ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The instance of EntityDAO that created this. It can access information about the
		/// Entity class, DataContext and backing data store.
		/// </summary>
		public BaseEntityDAO<TEntity> EntityDAO
		{
			get
			{
				return fEntityDAO;
			}
		}
		/// <summary>
		/// The hash code of the Entity's type
		/// </summary>
		public string EntityTypeHash
		{
			get
			{
				return fEntityTypeHash;
			}
		}
		/// <summary>
		/// The hash code of the DataContext's type
		/// </summary>
		public string DataContextTypeHash
		{
			get
			{
				return fDataContextTypeHash;
			}
		}

		/// <summary>
		/// Create a cache item policy that comes from the SelectArgs, if present. Otherwise, it comes from the entity cache.
		/// </summary>
		/// <param name="pSelectArgs"></param>
		protected CacheItemPolicy CreateLocalPolicy(SelectArgs pSelectArgs) {
			// A policy on the select arguments wins over the DAO default. The DAO default is a new
			// object on every read, so one query never changes it for the next.
			EntityCacheItemPolicy lEntityCachePolicy = pSelectArgs.EntityCacheItemPolicy;
			if (lEntityCachePolicy == null)
				lEntityCachePolicy = EntityDAO.EntityCacheItemPolicy;
			// A fresh CacheItemPolicy is built each time, because the cache takes ownership of a
			// policy and its change monitors once an item is added.
			CacheItemPolicy lResult = new CacheItemPolicy();
			lResult.AbsoluteExpiration = lEntityCachePolicy.AbsoluteExpiration;
			lResult.SlidingExpiration = lEntityCachePolicy.SlidingExpiration;
			lResult.Priority = lEntityCachePolicy.Priority;
			lResult.UpdateCallback = lEntityCachePolicy.UpdateCallback;
			lResult.RemovedCallback = lEntityCachePolicy.RemovedCallback;
			// The monitors are shared by reference, not cloned, so the same monitor instance ends
			// up in every policy built from this source policy.
			foreach (ChangeMonitor lChangeMonitor in lEntityCachePolicy.ChangeMonitors) {
				lResult.ChangeMonitors.Add(lChangeMonitor);
			}
			return lResult;
		}


	}
}
