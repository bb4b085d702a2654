/*
 * A LINQ to SQL data context and its Part entity and DAO over a SQLite file. The file name carries
 * the process id. The static constructor deletes any old file, then creates and seeds the Parts
 * table before the first context is used. Part maps its Stock property to the Qty column and
 * refuses to be deleted when it is named Keep.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.EntityDAO;
using LinqToSqlOnSqlite;

namespace BackEnd.Tests.Providers
  {
  // The LINQ to SQL classes a user's .dbml would generate, and their DAO, over the SQLite stand-in connection.
  public class StockDataContext : DataContext
    {
    /// <summary>
    /// Gives each test process its own database file in the temp folder.
    /// </summary>
    public static readonly string ConnectionString = "Data Source=" + Path.Combine (Path.GetTempPath (), "backend-stock-" + System.Diagnostics.Process.GetCurrentProcess ().Id + ".db");

    public StockDataContext () : base (new SqlServerOnSqliteConnection (ConnectionString)) { }
    public Table<Part> Parts { get { return GetTable<Part> (); } }

    /// <summary>
    /// Runs once, before the first use of StockDataContext. The instance built inside it already
    /// sees the finished static ConnectionString. It seeds three parts with Ids 1 to 3, and the
    /// second has a null Qty.
    /// </summary>
    static StockDataContext ()
      {
      // Cutting off the Data Source= prefix leaves the file path. File.Delete does nothing when
      // the file does not exist, so the first run in a clean temp folder also works.
      File.Delete (ConnectionString.Substring ("Data Source=".Length));
      using (var lContext = new StockDataContext ())
        lContext.ExecuteCommand ("CREATE TABLE Parts (Id integer PRIMARY KEY AUTOINCREMENT, Name nvarchar(20) NOT NULL, Qty int);" +
          "INSERT INTO Parts (Name, Qty) VALUES ('Nut', 5), ('Bolt', NULL), ('Gear', 2)");
      }
    }

  [Table (Name = "Parts"), EntityDAOType (typeof (PartDAO)), TableName ("Parts")]
  [System.ComponentModel.DataAnnotations.DisplayColumn ("Name", "Name")]
  public class Part : IValidateEntity
    {
    // A part named Keep may not be deleted.
    public IEnumerable<ValidationResult> Validate (ChangeAction pAction)
      {
      // Only a delete of a part named Keep yields an error. Every other action and part returns
      // null, meaning no errors.
      return pAction == ChangeAction.Delete && Name == "Keep" ? new[] { new ValidationResult ("Keep stays.") } : null;
      }

    /// <summary>
    /// The database generates the Id on insert.
    /// </summary>
    [Column (IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY")]
    public int Id { get; set; }
    [Column (DbType = "NVarChar(20) NOT NULL", CanBeNull = false)]
    public string Name { get; set; }
    /// <summary>
    /// The property is named Stock but maps to the Qty column. It is nullable because Qty allows
    /// NULL.
    /// </summary>
    [Column (Name = "Qty", DbType = "Int")]
    public int? Stock { get; set; }
    }

  public class PartDAO : LINQtoSQLEntityDAO<Part>
    {
    public PartDAO () : base (typeof (StockDataContext)) { }
    }
  }
