using System.Linq;
using GarlaNia.DataSources.EntityDAO;
using System.Runtime.Caching;
using System.Web.Caching;

namespace GarlaNia.DataSources.EntityCache
{
	/// <summary>
	/// Entity Caching provider that keeps track of query executions
	/// and their results in System.Runtime.Caching.MemoryCache
	/// </summary>
	/// <typeparam name="TEntity">The name of the entity class</typeparam>
	/// <typeparam name="TEntityDAO">The data access class that inherits from BaseEntityDAO</typeparam>
	/// <remarks>
	/// <para>Snapshot caching works especially well for web controls. Each control gets its own
	/// DataContext but shares the same entity cache. A problem on one web page no longer
	/// affects the rest of the application since the DataContext is not maintained between postbacks.
	/// </para>
	/// </remarks>
	/// <seealso href="ASPNETEDF_UsingMemorySnapshotCache.htm">Using an in-memory Snapshot Entity Cache</seealso>
	public class MemorySnapshotEntityCache<TEntity, TEntityDAO> : OCSnapshotEntityCache<TEntity, TEntityDAO>
		where TEntityDAO : EntityDAO.BaseEntityDAO<TEntity>
		where TEntity : class, new()
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public MemorySnapshotEntityCache(BaseEntityDAO<TEntity> pEntityDAO)
			: base(pEntityDAO)
		{
		}

		/// <summary>
		/// Returns System.Runtime.Caching.MemoryCache.Default. Developers should *not* change this behavior.
		/// </summary>
		protected override ObjectCache RetrieveObjectCache()
		{
			// MemoryCache.Default is shared by the whole process, so every DAO and control sees
			// the same snapshots. This is why ClearAll removes entries by key header.
			return MemoryCache.Default;
		}
		/// <summary>
		/// Returns null, thereby ignoring the concept of regions.
		/// </summary>
		protected override string RegionName()
		{
			// MemoryCache does not support regions and throws when given a region name, so this
			// must stay null.
			return null;
		}

	}
}
