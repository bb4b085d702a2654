/*
 * Creates the SQLite database behind the Shop Entity Framework model and points Entity Framework
 * at it. The file name carries the process id, so separate test processes use separate files.
 * EntityConnectionString joins the Shop csdl, ssdl and msl resources embedded in the ShopEntities
 * assembly with a SQLite connection to that file. Start, guarded by a lock and a flag, registers
 * the schema resources, rebuilds the database and registers the EF context's descriptors once per
 * process.
 */
using System.IO;
using System.Data.SQLite;

namespace BackEnd.Tests.Providers
  {
  public static class ShopDatabase
    {
    /// <summary>
    /// Gives each test process its own database file in the temp folder.
    /// </summary>
    public static readonly string File = Path.Combine (Path.GetTempPath (), "backend-shop-" + System.Diagnostics.Process.GetCurrentProcess ().Id + ".db");
    public static string EntityConnectionString
      {
      get
        {
        string lResources = "res://" + typeof (ShopEntities).Assembly.GetName ().Name + "/Shop.";
        return "metadata=" + lResources + "csdl|" + lResources + "ssdl|" + lResources + "msl;provider=System.Data.SQLite;provider connection string='Data Source=" + File + "'";
        }
      }

    private static bool fCreated;

    /// <summary>
    /// What Application_Start does, once a run: the schema resources, the database, the model's descriptors.
    /// </summary>
    public static void Start ()
      {
      // The static readonly File string serves as the lock object; together with fCreated it lets
      // concurrent tests call Start while only the first call does the work.
      lock (File)
        {
        if (fCreated)
          return;
        EntityFrameworkOnSqlite.EntityFrameworkSchemaResources.Register ();
        // The database is created before the ShopEntities context below is opened to register the
        // descriptors.
        Create ();
        using (var lContext = new ShopEntities ())
          GarlaNia.DataSources.Descriptors.EFDataContextDescriptors.RegisterEFDataContext (lContext);
        fCreated = true;
        }
      }

    private static void Create ()
      {
      // A file left over under the same name is removed, so the seed rows below always start from
      // Id 1.
      if (System.IO.File.Exists (File)) System.IO.File.Delete (File);
      using (var lConnection = new SQLiteConnection ("Data Source=" + File))
        {
        lConnection.Open ();
        using (var lCommand = lConnection.CreateCommand ())
          {
          // Worked example: AUTOINCREMENT gives vendor Id 1 and categories Ids 1 to 3, and the
          // single VendorCategories row links vendor 1 to category 1.
          lCommand.CommandText = "CREATE TABLE Vendors (Id integer PRIMARY KEY AUTOINCREMENT, Name nvarchar(40) NOT NULL);" +
            "CREATE TABLE Categories (Id integer PRIMARY KEY AUTOINCREMENT, Name nvarchar(30));" +
            "CREATE TABLE VendorCategories (VendorId integer NOT NULL, CategoryId integer NOT NULL, PRIMARY KEY (VendorId, CategoryId));" +
            "INSERT INTO Vendors (Name) VALUES ('Acme'); INSERT INTO Categories (Name) VALUES ('Tools'), ('Food'), ('Toys');" +
            "INSERT INTO VendorCategories VALUES (1, 1);";
          lCommand.ExecuteNonQuery ();
          }
        }
      }
    }
  }
