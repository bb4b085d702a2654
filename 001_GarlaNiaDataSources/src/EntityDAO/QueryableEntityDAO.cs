using System;
using System.Linq;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.Descriptors;
using System.Linq.Dynamic.Core;
using System.Text;


namespace GarlaNia.DataSources.EntityDAO {
  /// <summary>
  /// Abstract class for an Entity Data Access Object that uses queryable data context object to manage the underlying data 
  /// source. In other words, its data operations revolve around LINQ queryable objects or compatible objects.
  /// </summary>
  /// <typeparam name="TEntity">The type of the entity object that it interacts with.</typeparam>
  public abstract class QueryableEntityDAO<TEntity> : BaseEntityDAO<TEntity> where TEntity : class, new() {

    #region Construction 

    /// <summary>
    /// Constructs the Entity DAO either by attaching it to an existing data context object or setting up the data context class for when it creates one.
    /// </summary>
    /// <param name="pDataContext">If an object, then it expects the instance of an existing data context object. If a Type, then it expects the type of the data context class that it should create when needed.
    /// Required.</param>
    public QueryableEntityDAO(object pDataContext) : base(pDataContext) { }

    /// <summary>
    /// Constructs the Entity DAO either by attaching it to an existing data context object or setting up the data context class for when it creates one.
    /// </summary>
    /// <param name="pDataContextType">The type of the data context class that it should create when needed.</param>
    public QueryableEntityDAO(Type pDataContextType) : base (pDataContextType) { }
    #endregion

    /// <summary>
    /// Resolves the entity's table through IQueryableDataContext. A data context without that
    /// interface fails with NotSupportedException. A context that returns no table for the entity
    /// type fails with an Exception that names both types.
    /// </summary>
    protected virtual IQueryable GetQueryable() {
      object vDC = DataContext;
      if (vDC == null || !(vDC is IQueryableDataContext)) {
        throw new NotSupportedException("The DataContext does not implement IQueryableDataContext.");
      }
      // The entity's full type name fills the table name argument. BaseDAOStyleDataContext treats
      // that argument as informational only.
      IQueryable vQuery = ((IQueryableDataContext)vDC).GetQueryableTable(GetEntityType(), GetEntityType().FullName);
      if (vQuery == null) {
        throw new Exception("The DataContext class [" + vDC.GetType().FullName + "] does not support a table of type " + GetEntityType().FullName + " in its GetQueryableTable() method.");
      }
      return vQuery;
    }

    /// <summary>
    /// The select arguments wrap the full table query. Nothing runs against the database until the
    /// result is enumerated.
    /// </summary>
    protected override object PrepareQueryFromSelectArgs(SelectArgs pSelectArgs) {
      IQueryable vQuery = GetQueryable();
      PrepareSortExpression(pSelectArgs);
      return pSelectArgs.GetQueryable(vQuery);
    }

    /// <summary>
    /// CreateQuery rebuilds a query from the same expression and provider without running it. The
    /// cast holds only while the expression's element type is TEntity.
    /// </summary>
    public override IEnumerable QueryAndConvertToEntities(object pQuery, SelectArgs pSelectArgs) {
      if (pQuery is IQueryable) {
        IQueryable vQuery = (IQueryable)pQuery;
        return (IEnumerable<TEntity>)vQuery.Provider.CreateQuery(vQuery.Expression);
      }
      // pQuery must not be null, since the message reads its type.
      throw new NotSupportedException("Must override QueryAndConvertToEntities to support pQuery of type " + pQuery.GetType().FullName + ".");
    }

    /// <summary>
    /// Returns a query that had the Where() filter applied to it that reduces it to the item with the primary key, if one is defined.
    /// </summary>
    /// <param name="pQuery">The query generator to start from. Required.</param>
    /// <param name="pEntityToFind">The entity to look for. The primary keys are extracted from it. Required.</param>
    /// <returns>The new query that has had the Where() filter applied to it. When the Entity Descriptor has no 
    /// primary keys defined, then it returns the same obejct as pQuery.</returns>
    protected IQueryable ApplyPrimaryKeysToQuery(IQueryable pQuery, TEntity pEntityToFind) {
      // With no primary keys, the query comes back unfiltered.
      ColumnDescriptors vAllKeys = GetEntityDescriptor().AllPrimaryKeys();
      if (vAllKeys.Count == 0) {
        return pQuery;
      }
      // Builds a Dynamic LINQ predicate with positional placeholders. For keys OrderID and LineNo
      // it gives "((OrderID=@0) AND (LineNo=@1))", with the two key values at indexes 0 and 1. The
      // same i names the placeholder and fills vParsingValues, which keeps them aligned.
      StringBuilder sb = new StringBuilder();
      object[] vParsingValues = new object[vAllKeys.Count];
      sb.Append("(");
      for (int i = 0; i < vAllKeys.Count; i++) {
        if (i > 0) {
          sb.Append(" AND ");
        }
        ColumnDescriptor vColumnDescriptor = vAllKeys[i];
        sb.Append("(");
        // Uses the property name rather than the database column name, because the predicate is
        // evaluated against entity members.
        sb.Append(vColumnDescriptor.PropertyInfo.Name);
        sb.Append("=");
        string vArg = "@" + i.ToString();
        sb.Append(vArg);
        sb.Append(")");
        vParsingValues[i] = vColumnDescriptor.GetValue(pEntityToFind);
      }
      sb.Append(")");
      return pQuery.Where(sb.ToString(), vParsingValues);
    }

    /// <summary>
    /// Evaluates the pQuery object and registers the fundamental values into the pSelectArgs object for when it needs to
    /// create a unique key for caching.
    /// </summary>
    /// <param name="pQuery">The object that reflects the query. Must NOT be null. When it is not of the correct type, it
    /// throws a NotSupportedException.</param>
    /// <param name="pSelectArgs">The select arguments that maybe calls for sorting or paging. Must NOT be null.</param>
    public override void RegisterForCacheKey(object pQuery, SelectArgs pSelectArgs) {
      // Only the IQueryable contributes to the cache key.
      if (pQuery is IQueryable) {
        //We can ignore the SelectArgs, because if all the cache keys of the IQueryable are not unique, then
        //the SelectArgs are different by definition.
        pSelectArgs.RegisterForCacheKey((IQueryable)pQuery);
        return;
      }
      throw new NotSupportedException("The class for the pQuery parameter must implement IQueryable.");
    }

  }
}
