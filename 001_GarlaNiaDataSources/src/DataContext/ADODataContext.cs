using _System = global::System;
using GarlaNia.DataSources.Descriptors;

namespace GarlaNia.DataSources.DataContext {

  /// <summary>
  /// Base class for Data Contexts that connect to an ADO.NET SQL database.
  /// </summary>
  /// <remarks>
  /// You will need to inherit BaseDAOStyleDataContext instead of this if the database is not a SQL database. In that case,
  /// specify the connection string explicitly.
  /// </remarks>
  public abstract class ADODataContext : BaseDAOStyleDataContext {
    /// <summary>
    /// Constructs the ADODataContext. It has no entity types, so you either created the source with DynamicEntityDataSource
    ///  or assign entity types to it with AddEntityType.
    /// </summary>
    /// <param name="pConnectionStringName">The name of connection string to use from the Web.Config or App.Config. Required.</param>
    public ADODataContext(string pConnectionStringName) {
      // The connection type comes from the same configuration entry as the connection string.
      DbConnectionType vConnectionType;
      fConnectionString = Misc.GetConnectionString(pConnectionStringName, out vConnectionType);
      fDbConnectionType = vConnectionType;
    }

    /// <summary>
    /// Constructs the ADODataContext.
    /// </summary>
    /// <param name="pConnectionStringName">The name of connection string to use from the Web.Config or App.Config. Required.</param>
    /// <param name="pEntityTypes"> The supported entity types. They are added to OwnedTypes.</param>
    public ADODataContext(string pConnectionStringName, params System.Type[] pEntityTypes)
      : base(pEntityTypes) {
      DbConnectionType vConnectionType;
      fConnectionString = Misc.GetConnectionString(pConnectionStringName, out vConnectionType);
      fDbConnectionType = vConnectionType;
    }

    /// <summary>
    /// The Unknown initializer runs before either constructor body, which then overwrites it with
    /// the detected type.
    /// </summary>
    string fConnectionString;
    DbConnectionType fDbConnectionType = DbConnectionType.Unknown;

    /// <summary>
    /// The connection string to use
    /// </summary>
    public string ConnectionString {
      get {
        return fConnectionString;
      }
    }

    /// <summary>
    /// The type of database connection (SqlConnection or OleDbConnection). It is set thru the constructor from the connection
    /// string. When this is Unknown, GetDbConnection throws a NotImplementedException.
    /// </summary>
    public DbConnectionType DbConnectionType {
      get { return fDbConnectionType; }
      // Setting this after construction overrides the detected type. It takes effect on the next
      // GetDbConnection call.
      set { fDbConnectionType = value; }
    }

    /// <summary>
    /// Called by subclasses to create the Db Connection object. It creates the DbConnection subclass necessary for the 
    /// provider determined by the DbConnectionType.
    /// </summary>
    /// <returns>The DbConnection</returns>
    protected virtual System.Data.Common.DbConnection GetDbConnection() {
      // Creates a new connection on every call and does not open it. The caller owns it and must
      // dispose it. Unknown, or any other type, throws NotImplementedException.
      System.Data.Common.DbConnection vConn;
      switch (fDbConnectionType) {
        case DbConnectionType.Sql:
          vConn = new _System.Data.SqlClient.SqlConnection(fConnectionString);
          break;
        case DbConnectionType.OleDb:
          vConn = new _System.Data.OleDb.OleDbConnection(fConnectionString);
          break;
        default:
          throw new _System.NotImplementedException("");
      }
      return vConn;
    }

  }
}
