using System.Collections.Generic;
using System.Linq;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources.EntityCache
{
  /// <summary>
  /// This interface is designed for classes that act as shared caches of entities.
  /// </summary>
  /// <typeparam name="TEntity"></typeparam>
  public interface IEntityCache<TEntity>
  {
    /// <summary>
    /// Called when an EntityDAO is about to run GetSelect.
    /// 
    /// This method will use the SelectArgs to identify the selection, and based
    /// on its arguments, check the cache and return the cached list if its
    /// available or allow the EntityDAO to read the database.
    /// </summary>
    /// <param name="pSelectArgs"></param>
    /// <returns>null=tell the EntityDAO to read the database. Some IEnumerable=its a list of entities</returns>
    IEnumerable<TEntity> GetForSelect(SelectArgs pSelectArgs);


    /// <summary>
    /// Called when an EntityDAO has retrieved the data from the database. The
    /// SelectArgs define the original selection criteria used to pull the data.
    /// </summary>
    /// <param name="pEntityListToCache">All the entities that the EntityDAO retrieved from the database.</param>
    /// <param name="pSelectArgs">The original selection criteria.</param>
    /// <returns>true=we implement the caching technique, false=the EntityDAO can cache it through SelectArgs logic</returns>
    bool SetFromSelect(IEnumerable<TEntity> pEntityListToCache, SelectArgs pSelectArgs);


    /// <summary>
    /// Called when an EntityDAO has performed an Insert
    /// </summary>
    /// <param name="pEntity"></param>
    void InsertedEntity(TEntity pEntity);
    
    /// <summary>
    /// Called when an EntityDAO has performed an Update
    /// </summary>
    /// <param name="pEntity"></param>
    void UpdatedEntity(TEntity pEntity);
    
    /// <summary>
    /// Called when an EntityDAO has performed an Delete
    /// </summary>
    /// <param name="pEntity"></param>
    void DeletedEntity(TEntity pEntity);

    /// <summary>
    /// Drops every entry this cache holds for the entity type, for when data changed outside this
    /// cache.
    /// </summary>
    void ClearAll();
  }
}
