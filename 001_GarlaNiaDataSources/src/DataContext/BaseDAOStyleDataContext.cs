using System;
using System.Linq;
using System.Collections.Generic;


namespace GarlaNia.DataSources.DataContext {

  /// <summary>
  /// Base class for Data Contexts that support the specializes IDataContext, IQueryableDataContext, IEntityFactoryDataContext interfaces.
  /// These DAO interfaces define members for uses by EntityDAO and EntityDAODataSource classes as well as anything that uses DAo-style access.
  /// </summary>
  /// <remarks>
  /// This provides simple implementations of the DAO-style interfaces to make it easier to create new
  /// Data Contexts special to your EntityDAO or Entity Data Source objects.
  /// 
  /// The default contructor is a requirement for Data Contexts that are attached to an EntityDAO or EntityDAODataSource object.
  /// 
  /// Be sure to inherit BaseDAOStyleDataContext in your Data Context class. You will want to override its GetQueryableTable()
  /// method to return the table for LINQ. ADO.NET EntityDAOs require this to be able to query against TEntity. The LINQ 
  /// to SQL EntityDAO uses its own.
  /// </remarks>
  public abstract class BaseDAOStyleDataContext : IDataContext, IQueryableDataContext, IEntityFactoryDataContext {

    #region Construction

    /// <summary>
    /// Accepts duplicates, since neither the constructor nor AddEntityType checks for them.
    /// </summary>
    private List<Type> fEntityTypes = new List<Type>();
    
    /// <summary>
    /// Default constructor.
    /// </summary>
    public BaseDAOStyleDataContext() { }

    /// <summary>
    /// Constructs the DataContext
    /// </summary>
    /// <param name="pEntityTypes">The indicated Entity types that this supports. They are added to OwnedTypes.</param>
    public BaseDAOStyleDataContext(params Type[] pEntityTypes) {
      fEntityTypes.AddRange(pEntityTypes);
    }

    #endregion

    /// <summary>
    /// Returns the list of Entity Types that this data context class supports.
    /// </summary>
    public IEnumerable<System.Type> OwnedTypes {
      // Exposes the backing list itself, not a copy.
      get { return fEntityTypes; }
    }

    
    /// <summary>
    /// Used to assign to OwnedTypes any entity types that you did not pass in the constructor.
    /// </summary>
    /// <param name="pEntityType">The entity type to add.</param>
    public void AddEntityType(Type pEntityType) {
      fEntityTypes.Add(pEntityType);
    }

    #region IQueryableDataContext Members
    /// <summary>
    /// DAO Interface Member. Returns an IQueryable object with the named entity type available.
    /// </summary>
    /// <remarks>
    /// This is used with ADO.NET DAOs to obtain the table for LINQ queries. It returns an IQueryable object
    /// of the table for the EntityDAO of the specified type.
    /// 
    /// It throws a NotImplemented exception by default. Override this to use it with an EntitDAO.
    /// </remarks>
    /// <param name="pEntityType">The entity type that is being requested by the caller.</param>
    /// <param name="pTableName">Informational only, already stored in the TableName property of the calling EntityDAO.</param>
    public virtual System.Linq.IQueryable GetQueryableTable(System.Type pEntityType, string pTableName) {
      // QueryableEntityDAO.GetQueryable reaches this unless a subclass overrides it.
      // LINQtoSQLEntityDAO reads its table without calling it.
      throw new NotImplementedException("Override the GetQueryableTable() method from the BaseDAOStyleDataContext class in your " + GetType().FullName + " class.");
    }

    #endregion

    #region IEntityFactoryDataContext Members
    /// <summary>
    /// DAO Interface Member. Creates a new Entity. By default it returns null. Some data context class may use this to 
    /// modify a new entity.
    /// </summary>
    /// <param name="pEntityType">The type of entity requested.</param>
    /// <returns>The newly created entity.</returns>
    public virtual object CreateEntity(Type pEntityType) { return null; }
    #endregion
    #region IDataContext Members
    /// <summary>
    /// Creates the EntityDAO specified. By default it attempts to call its constructor with the data context instance.
    /// You will need to override this to call the EntityDAO's special constructor if it is not supported.
    /// </summary>
    /// <param name="pEntityDAOType">The type of EntityDAO requested.</param>
    /// <returns>The EntityDAO.</returns>
    public virtual object CreateEntityDAO(Type pEntityDAOType) {
      try {
        // Needs a public constructor on the DAO type that accepts this context's type. Any
        // failure, including one thrown inside that constructor, is wrapped with the original as
        // the inner exception.
        return Activator.CreateInstance(pEntityDAOType, this);
      } catch (Exception cex) {
        throw new Exception("The class [" + pEntityDAOType.FullName + "] must either have a constructor that takes a single parameter for the DataContext object or your DataContext class [" + GetType().FullName + "] must use the CreateEntityDAO method to create it.", cex);
      }
    }

    /// <summary>
    /// Always returns false. Override it to return true when you have special needs for the EntityDAO.
    /// </summary>
    /// <returns>False.</returns>
    public virtual bool HandlesReleaseEntityDAO() { return false; }

    /// <summary>
    /// Throws a NotSupportedException. When you are using the default implementationa of HandlesReleaseEntityDAO (the return false), this is never called.
    /// However, if you overrode HandlesReleaseEntityDAO to return true, you MUST override ReleaseEntityDAO. 
    /// </summary>
    /// <param name="pEntityDAO">The EntityDAO to release.</param>
    /// <returns>Can't return anything.</returns>
    public virtual bool ReleaseEntityDAO(Object pEntityDAO) { throw new NotSupportedException(""); }
    #endregion

  }

  /// <summary>
  /// A dummy data context class that is used for EntityDAODataSource objects that don't need direct interaction with the data
  /// context.
  /// </summary>
  /// <typeparam name="TEntity">The type of entity supported from the entity data source</typeparam>
  public class DummyDataContext<TEntity> : GarlaNia.DataSources.DataContext.BaseDAOStyleDataContext {
    /// <summary>
    /// Registers TEntity as the only owned type. GetQueryableTable is not overridden, so it still
    /// throws.
    /// </summary>
    public DummyDataContext() : base(typeof(TEntity)) { }
  }
}
