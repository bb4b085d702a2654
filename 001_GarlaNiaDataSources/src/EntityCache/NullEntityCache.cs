using System.Collections.Generic;
using System.Runtime.Caching;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources.EntityCache
{
  /// <summary>
  /// This entity cache does nothing. It is a null object. Use it
  /// when you want to turn off caching.
  /// </summary>
  /// <typeparam name="TEntity"></typeparam>
  /// <typeparam name="TEntityDAO"></typeparam>
  public class NullEntityCache<TEntity,TEntityDAO> : BaseEntityCache<TEntity,TEntityDAO>
    where TEntity : class, new()
    where TEntityDAO : BaseEntityDAO<TEntity>
  {
    public NullEntityCache(BaseEntityDAO<TEntity> pEntityDAO)
      : base(pEntityDAO)
    { 
    }

    /// <summary>
    /// Returning null makes the DAO always read the database.
    /// </summary>
    public override IEnumerable<TEntity> GetForSelect(SelectArgs pSelectArgs)
    {
      return null;
    }

    public override bool SetFromSelect(IEnumerable<TEntity> pEntityListToCache,
      SelectArgs pSelectArgs)
    {
      // Returns true so the DAO does not fall back to caching through SelectArgs logic.
      return true;
    }

    public override void InsertedEntity(TEntity pEntity)
    {
    }

    public override void UpdatedEntity(TEntity pEntity)
    {
    }

    public override void DeletedEntity(TEntity pEntity)
    {
    }

    public override void ClearAll()
    {
    }
  }
}
