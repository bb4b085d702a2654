using System;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using System.Web.UI.WebControls.Expressions;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.Descriptors;


namespace GarlaNia.DataSources.EntityDAO {
  /// <summary>
  /// Abstract class for an Entity Data Access Object that works with the LINQ to SQL class generator from Microsoft. It uses a DataContext
  /// object to manage the underlying data source. It is a queryable object, so it works with LINQ syntax.
  /// </summary>
  /// <typeparam name="TEntity">The type of the entity object that it interacts with.</typeparam>
  public abstract class LINQtoSQLEntityDAO<TEntity> : QueryableEntityDAO<TEntity> where TEntity : class, new() {

    #region Construction 
    
    /// <summary>
    /// Constructs the Entity DAO either by attaching it to an existing data context object or setting up the data context class for when it creates one.
    /// </summary>
    /// <param name="pDataContext">If an object, then it expects the instance of an existing data context object. If a Type, then it expects the type of the data context class that it should create when needed.
    /// Required.</param>
    public LINQtoSQLEntityDAO(object pDataContext) : base(pDataContext) { }

    /// <summary>
    /// Constructs the Entity DAO either by attaching it to an existing data context object or setting up the data context class for when it creates one.
    /// </summary>
    /// <param name="pDataContextType">The type of the data context class that it should create when needed.</param>
    public LINQtoSQLEntityDAO(Type pDataContextType) : base (pDataContextType) { }

    #endregion


    #region NotifyEntityChanged Support
    /// <summary>
    /// Direct cast. It throws InvalidCastException when DataContext is not a LINQ to SQL
    /// DataContext.
    /// </summary>
    protected System.Data.Linq.DataContext QueryDataContextForLINQToSQL {
      get {
        return (System.Data.Linq.DataContext)DataContext;
      }
    }
    #endregion


    /// <summary>
    /// Returns the table object that is queryable from Linq. This performs a Queryable.AsQueryable() operation on a
    /// table object of type TEntity from the DataContext.
    /// </summary>
    /// <returns>The table object from LINQ to Entities as an IQueryable object..</returns>
    protected IQueryable<TEntity> GetTableAsQueryable() {
      return QueryDataContextForLINQToSQL.GetTable<TEntity>().AsQueryable();
    }

    /// <summary>
    /// Returns the table object that is queryable from Linq. This performs a Queryable.AsQueryable() operation on a
    /// table object of type TEntity from the indicated DataContext.
    /// </summary>
    /// <param name="pDataContext">The DataContext to use to get the table. Required.</param>
    /// <returns>The table object from LINQ to Entities as an IQueryable object..</returns>
    protected IQueryable<TEntity> GetTableAsQueryable(System.Data.Linq.DataContext pDataContext) {
      return pDataContext.GetTable<TEntity>().AsQueryable();
    }


    /// <summary>
    /// Reads the LINQ to SQL table directly, so the data context never needs to implement
    /// IQueryableDataContext.
    /// </summary>
    protected override IQueryable GetQueryable() {
      return QueryDataContextForLINQToSQL.GetTable<TEntity>().AsQueryable();
    }

    #region Insert, Update and Delete Implementations
    /// <summary>
    /// Overrides ExecuteInsertCommand. It calls DataContext's InsertOnSubmit() (or equivalent).
    /// </summary>
    /// <param name="pEntity">The entity to insert.</param>
    protected override void ExecuteInsertCommand(TEntity pEntity) {
      // Validation runs before a data context is created, so a rejected entity never opens one.
      ValidateEntity(pEntity, ChangeAction.Insert);
      // Each write gets its own data context from the factory instead of the DataContext property.
      // The finally hands it back even when SubmitChanges throws.
      System.Data.Linq.DataContext vDC = (System.Data.Linq.DataContext)DataContextFactoryManager.OnCreate(DataContextType);
      try {
        System.Data.Linq.Table<TEntity> vTable = vDC.GetTable<TEntity>();
        vTable.InsertOnSubmit(pEntity);
        vDC.SubmitChanges();
      } finally {
        DataContextFactoryManager.OnRelease(vDC);
      }
    }

    protected override void ExecuteUpdateCommand(TEntity pEntity) {
      ValidateEntity(pEntity, ChangeAction.Update);
      System.Data.Linq.DataContext vDC = (System.Data.Linq.DataContext)DataContextFactoryManager.OnCreate(DataContextType);
      try {
        // Re-reads the stored row through this context so its change tracker records the copied
        // values as changes. pEntity itself is never attached.
        System.Linq.IQueryable vQueryable = GetTableAsQueryable(vDC);
        vQueryable = ApplyPrimaryKeysToQuery(vQueryable, pEntity);
        // Only the first match is used. When no row matches, SubmitChanges has nothing to write
        // and no error is raised.
        foreach (TEntity vE in vQueryable) {
          //Copy the submitted values into the entity associated with the primary key.
          Dictionary<string, Exception> vValidationErrors = CopyEntity(vE, pEntity);
          // When this throws, SubmitChanges is skipped, and the finally still releases the
          // context.
          ReportFieldValidationErrors(vValidationErrors); //will throw the ValidationException
          break;
        }
        vDC.SubmitChanges();
      } finally {
        DataContextFactoryManager.OnRelease(vDC);
      }
    }

    protected override void ExecuteDeleteCommand(TEntity pEntity) {
      ValidateEntity(pEntity, ChangeAction.Delete);
      System.Data.Linq.DataContext vDC = (System.Data.Linq.DataContext)DataContextFactoryManager.OnCreate(DataContextType);
      try {
        System.Linq.IQueryable vQueryable = GetTableAsQueryable(vDC);
        vQueryable = ApplyPrimaryKeysToQuery(vQueryable, pEntity);
        // DeleteOnSubmit needs an entity tracked by this context, so the row is deleted from the
        // fresh read rather than from pEntity. No match means nothing is deleted.
        System.Data.Linq.Table<TEntity> table = vDC.GetTable<TEntity>();
        foreach (TEntity vE in vQueryable) {
          table.DeleteOnSubmit(vE);
          break;
        }
        vDC.SubmitChanges();
      } finally {
        DataContextFactoryManager.OnRelease(vDC);
      }
    }

    #endregion Insert, Update and Delete Implementations
    
  }
}
