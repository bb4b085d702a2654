using System.ComponentModel.DataAnnotations;
using System.Data;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.DataContext;
using SqlServerOnSqlite;

namespace GarlaNia.DataSources.Example {
  /// <summary>
  /// The example's entity: one row of the Products table (Example.sql).
  /// </summary>
  [EntityDAOType (typeof (ProductDAO))]
  [TableName ("Products")]
  [DisplayColumn ("Name", "Name")]
  public class Product {
    [ColumnDbInfo (SqlDbType.Int, true, true, false)]
    public int ProductID { get; set; }

    [ColumnDbInfo (SqlDbType.NVarChar, 50)]
    public string Name { get; set; }

    [ColumnDbInfo (SqlDbType.NVarChar, 30)]
    public string Category { get; set; }

    [ColumnDbInfo (SqlDbType.Money)]
    public decimal Price { get; set; }
  }

  /// <summary>
  /// The DAO of Product. Its Select, Insert, Update and Delete methods come from BaseEntityDAO;
  /// ADOEntityDAO builds the SQL Server commands, which the SqlServerOnSqlite stand-in runs.
  /// </summary>
  public class ProductDAO : SqliteADOEntityDAO<Product> {
    public ProductDAO (object pDataContext) :
      base (pDataContext) {
    }
  }

  /// <summary>
  /// Hands the DAO the "Example" connection string of Web.config.
  /// </summary>
  public class ExampleDataContext : ADODataContext {
    public ExampleDataContext () :
      base ("Example", typeof (Product)) {
    }
  }
}
