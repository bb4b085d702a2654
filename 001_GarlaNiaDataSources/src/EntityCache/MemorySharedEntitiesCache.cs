using System.Web;
using System.Web.UI;
using System.Runtime.Caching;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources.EntityCache
{
  /// <summary>
  /// This is an implementation of OCSharedEntitiesCache that uses .NET 4.0's
  /// ObjectCache class and specifically use the MemoryCache of that
  /// framework.
  /// </summary>
  /// <typeparam name="TEntity"></typeparam>
  /// <typeparam name="TEntityDAO"></typeparam>
  public class MemorySharedEntitiesCache<TEntity,TEntityDAO> : OCSharedEntitiesCache<TEntity,TEntityDAO>
    where TEntity : class, new()
    where TEntityDAO : BaseEntityDAO<TEntity>
  {
    /// <summary>
    /// MemoryCache.Default is process-wide, so instances for the same entity type share entries and
    /// clearing one clears them all.
    /// </summary>
    public MemorySharedEntitiesCache(BaseEntityDAO<TEntity> pEntityDAO)
      : base(pEntityDAO)
    { 
    }

    protected override ObjectCache RetrieveObjectCache()
    {
      // The same default instance is returned every time, so all caches of this class share one
      // store.
      return MemoryCache.Default;
    }

    protected override string RegionName()
    {
      // No region: MemoryCache rejects a non-null region name, and the brute-force Remove ignores
      // regions.
      return null;
    }
  }
}
