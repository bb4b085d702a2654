using System;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;

using System.Web.UI;
using System.Web.DynamicData;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Common;

using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.EntityDAO
  {
  /// <summary>
  /// DAO that provides services for an EntityModelProvider over an Entity Framework 4 model.
  /// </summary>
  public class EFEntityDAO<TEntity> : QueryableEntityDAO<TEntity> where TEntity : class, new()
    {

    public EFEntityDAO (object pDataContext) : base (pDataContext) { }
    public EFEntityDAO (Type pDataContextType) : base (pDataContextType) { }

    protected ObjectContext QueryDataContextForEF
      {
      get
        {
        return (ObjectContext)DataContext;
        }
      }

    /// <summary>
    /// Returns the ObjectQuery to use with LINQ using the Linq to Entity framework. 
    /// Pass your ObjectContext into the ObjectContext argument.
    /// </summary>
    protected ObjectQuery<TEntity> GetTable (ObjectContext pDataContext)
      {
      // The table name is wrapped in brackets so that Entity SQL treats it as an identifier, such
      // as "[Customers]".
      return pDataContext.CreateQuery<TEntity> ("[" + TableName + "]");
      }


    protected IQueryable<TEntity> GetTableAsQueryable (ObjectContext pDataContext)
      {
      return GetTable (pDataContext).AsQueryable<TEntity> ();
      }

    protected IQueryable<TEntity> GetTableAsQueryable ()
      {
      return GetTable (QueryDataContextForEF).AsQueryable<TEntity> ();
      }

    /// <summary>
    /// Returns the IQueryable to use with Entity Framework
    /// </summary>
    protected override IQueryable GetQueryable ()
      {
      return GetTableAsQueryable (QueryDataContextForEF);
      }


    #region CRUD methods

    /// <summary>
    /// Insert
    /// </summary>
    /// <param name="pEntity"></param>
    protected override void ExecuteInsertCommand (TEntity pEntity)
      {
      ValidateEntity (pEntity, ChangeAction.Insert);

      // Each command gets its own context from the factory. The finally block returns it even when
      // SaveChanges throws.
      ObjectContext lObjectContext = (ObjectContext)DataContextFactoryManager.OnCreate (DataContextType);
      try
        {
        lObjectContext.AddObject (TableName, pEntity);
        ApplyAdditionalChanges (lObjectContext, pEntity);

        lObjectContext.SaveChanges ();
        }
      finally
        {
        DataContextFactoryManager.OnRelease (lObjectContext);
        }
      }
    /// <summary>
    /// Update
    /// </summary>
    protected override void ExecuteUpdateCommand (TEntity pEntity)
      {
      ValidateEntity (pEntity, ChangeAction.Update);
      ObjectContext lObjectContext = (ObjectContext)DataContextFactoryManager.OnCreate (DataContextType);
      try
        {
        string lEntitySetName = "";
        // for MetadataTest code-aggregated DataContext
        if (lObjectContext.DefaultContainerName == null)
          {
          // A context with no default container needs the entity set qualified by the context's
          // type name.
          lEntitySetName = lObjectContext.GetType ().Name + "." + TableName;
          }
        else
          {
          lEntitySetName = TableName;
          }
        lObjectContext.AttachTo (lEntitySetName, pEntity);
        // Every property is marked modified, so all columns are written, not only the changed
        // ones.
        lObjectContext.ObjectStateManager.ChangeObjectState (pEntity, System.Data.EntityState.Modified);

        ApplyAdditionalChanges (lObjectContext, pEntity);

        lObjectContext.SaveChanges ();
        }
      finally
        {
        DataContextFactoryManager.OnRelease (lObjectContext);
        }
      }

    /// <summary>
    /// Delete
    /// </summary>
    protected override void ExecuteDeleteCommand (TEntity pEntity)
      {
      ValidateEntity (pEntity, ChangeAction.Delete);
      ObjectContext lObjectContext = (ObjectContext)DataContextFactoryManager.OnCreate (DataContextType);
      try
        {
        IQueryable infoTable = GetTableAsQueryable (lObjectContext);
        // The row is re-read by primary key within this context, because DeleteObject needs an
        // entity that this context tracks.
        infoTable = ApplyPrimaryKeysToQuery (infoTable, pEntity);
        foreach (TEntity lEntity in infoTable)
          {
          lObjectContext.DeleteObject (lEntity);
          // Only the first match is deleted. When nothing matches, SaveChanges runs with no
          // changes and no error is raised.
          break;
          }
        lObjectContext.SaveChanges ();
        }
      finally
        {
        DataContextFactoryManager.OnRelease (lObjectContext);
        }
      }
    #endregion

    /// <summary>
    /// Register query for cache key.
    /// This method handles queries of type ObjectQuery.
    /// </summary>
    public override void RegisterForCacheKey (object pQuery, GarlaNia.DataSources.EntityDAO.SelectArgs pSelectArgs)
      {
      if (pQuery is ObjectQuery<TEntity>)
        {
        // ObjectQuery is registered on its own path. Any other query type goes to the base class.
        pSelectArgs.RegisterForCacheKey<TEntity> ((ObjectQuery<TEntity>)pQuery);
        }
      else
        {
        base.RegisterForCacheKey (pQuery, pSelectArgs);
        }
      }

    /// <summary>
    /// If the entity is IEFAdditionalChanges, applies each of its AdditionalChanges that has changes before SaveChanges.
    /// </summary>
    /// <returns>true when at least one change was applied.</returns>
    protected virtual bool ApplyAdditionalChanges (ObjectContext pObjectContext, TEntity pEntity)
      {
      bool rHasChanges = false;

      if (pEntity is IEFAdditionalChanges)
        {
        // The cast to BaseEFAdditionalChanges throws if an item in AdditionalChanges is of another
        // type.
        foreach (BaseEFAdditionalChanges vEntity in (pEntity as IEFAdditionalChanges).AdditionalChanges)
          {
          if (vEntity.HasChanges ())
            {
            // Only items that report changes are applied. The return value is true if at least one
            // was applied.
            vEntity.Apply (pObjectContext, pEntity);
            rHasChanges = true;
            }
          }
        }
      return rHasChanges;
      }
  }
}
