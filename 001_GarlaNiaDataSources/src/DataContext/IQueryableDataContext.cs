using System;
using System.Linq;

namespace GarlaNia.DataSources.DataContext
{
  /// <summary>
  /// This interface is implemented by your DataContext if it can return
  /// a queryable table for an entity type.
  /// </summary>
  public interface IQueryableDataContext
  {
    /// <summary>
    /// Returns the queryable table for the entity type and table name given.
    /// </summary>
    /// <param name="pEntityType">The type of the entity held by the table</param>
    /// <param name="pTableName">The name of the table</param>
    /// <returns>The queryable table</returns>
    IQueryable GetQueryableTable(Type pEntityType, string pTableName);
  }
}
