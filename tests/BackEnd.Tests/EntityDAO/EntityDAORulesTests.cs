/*
 * Tests rules of the EntityDAO classes and the EntityDAODataSource against the example's SQLite
 * database. Each test body goes through Run, so it gets a newly built database in an AppDomain of
 * its own. The types before the tests are fixtures: a DAO that asks for the original entity first,
 * an entity that names no DAO, and the Stalls and Horses tables that Stable creates. Data source
 * tests build a page's source with Source, act through its view, and check the tables directly
 * with Sql.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GarlaNia.DataSources;
using GarlaNia.DataSources.EntityCache;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.EntityDAO;
using GarlaNia.DataSources.Example;
using SqlServerOnSqlite;
using Xunit;
using static BackEnd.Tests.EntityDAO.ExampleDomain;

namespace BackEnd.Tests.EntityDAO
  {
  /// <summary>Updates with the original entity first, as its UpdateMethodRules ask.</summary>
  [UpdateMethodRules (true)]
  public class OriginalFirstProductDAO : ProductDAO
    {
    /// <summary>
    /// Static, so it records calls from any instance the view creates; each test body runs in a new
    /// AppDomain, which gives it its own copy starting empty.
    /// </summary>
    public static string Calls = "";

    public OriginalFirstProductDAO (object pDataContext) : base (pDataContext) { }

    /// <summary>
    /// Gets the original first: with the view's old Name "Saw" and new Name "Hand saw", Calls
    /// becomes "Saw &gt; Hand saw". The one-argument Update then writes only the changed entity.
    /// </summary>
    public void Update (Product pOriginal, Product pChanged)
      {
      Calls += pOriginal.Name + " > " + pChanged.Name;
      Update (pChanged);
      }
    }

  /// <summary>An entity that names no EntityDAO.</summary>
  [TableName ("Products")]
  public class ProductWithoutDAO
    {
    [ColumnDbInfo (SqlDbType.Int, true, true, false)]
    public int ProductID { get; set; }
    }

  /// <summary>A row of the Stalls table that the key tests make: a two-column key.</summary>
  [EntityDAOType (typeof (StallDAO)), TableName ("Stalls")]
  public class Stall
    {
    /// <summary>
    /// Together with StallNo, this forms the key that Stable's CREATE TABLE declares. Stall 2
    /// exists in both North and South, so a lookup that matched only StallNo would not find one
    /// row.
    /// </summary>
    [ColumnDbInfo (SqlDbType.NVarChar, 10, true, false, false)]
    public string Barn { get; set; }
    [ColumnDbInfo (SqlDbType.Int, true, false, false)]
    public int StallNo { get; set; }
    [ColumnDbInfo (SqlDbType.NVarChar, 20)]
    public string Horse { get; set; }
    }

  public class StallDAO : SqliteADOEntityDAO<Stall>
    {
    public StallDAO (object pDataContext) : base (pDataContext) { }
    }

  /// <summary>A row of the Horses table, whose every column is named apart from its property.</summary>
  [EntityDAOType (typeof (HorseDAO)), TableName ("Horses")]
  public class Horse
    {
    /// <summary>
    /// The first argument names the column. Stable's Horses table holds horse_id and horse_name, so
    /// every query has to map Id and Name to those names.
    /// </summary>
    [ColumnDbInfo ("horse_id", SqlDbType.Int, true, false, false)]
    public int Id { get; set; }
    [ColumnDbInfo ("horse_name", SqlDbType.NVarChar, 20)]
    public string Name { get; set; }
    }

  public class HorseDAO : SqliteADOEntityDAO<Horse>
    {
    public HorseDAO (object pDataContext) : base (pDataContext) { }
    }

  public class StableDataContext : ADODataContext
    {
    public StableDataContext () : base ("Example", typeof (Stall), typeof (Horse)) { }
    }

  /// <summary>The rules the page's jobs rest on.</summary>
  public class EntityDAORulesTests
    {
    [Fact]
    public void WhereClauseWritesPropertyTokensThatTheADOPathMakesColumns ()
      {
      Run (() => {
        WhereClause lWhere = new WhereClause ("Category", "Tools", typeof (Product));
        lWhere.And (new WhereClause ("Price < @Price", new WhereClause.DbParameterData ("Price", DbType.Decimal, TypeCode.Decimal, 0, 10m)));
        Assert.Equal ("(({Category}=@Category)) AND (Price < @Price)", lWhere.Clause);
        Assert.Equal ("@Category=Tools @Price=10", String.Join (" ", lWhere.Parameters.Select (p => p.Name + "=" + p.Value)));
        // Running the clause through ProductDAO shows the ADO path turns {Category} into a real
        // column. Of the four Tools rows, only Screwdriver and Wrench cost under 10. The names are
        // sorted because the select sets no order.
        Assert.Equal (new[] { "Screwdriver", "Wrench" }, new ProductDAO (new ExampleDataContext ()).SelectUsingWhereClause (lWhere).Select (p => p.Name).OrderBy (n => n));
      });
      }

    /// <summary>
    /// Creates and fills both fixture tables before handing out a context. Call it once per test
    /// body: a second call would run CREATE TABLE on tables that already exist.
    /// </summary>
    private static ADODataContext Stable ()
      {
      Sql ("CREATE TABLE Stalls (Barn NVARCHAR(10), StallNo INT, Horse NVARCHAR(20), PRIMARY KEY (Barn, StallNo));"
        + "INSERT INTO Stalls VALUES ('North', 1, 'Dobbin'), ('North', 2, 'Bess'), ('South', 2, 'Trigger');"
        + "CREATE TABLE Horses (horse_id INTEGER PRIMARY KEY, horse_name NVARCHAR(20));"
        + "INSERT INTO Horses VALUES (6, 'Dobbin'), (7, 'Bess');");
      return new StableDataContext ();
      }

    [Fact]
    public void GetOneMatchesEveryColumnOfACompositeKey ()
      {
      // North 2 is Bess while South 2 is Trigger, so only a match on both values, given as Barn
      // then StallNo, returns Bess.
      Run (() => Assert.Equal ("Bess", new StallDAO (Stable ()).GetOne ("North", 2).Horse));
      }

    [Fact]
    public void SelectOneFindsAKeyColumnNamedApartFromItsProperty ()
      {
      // Single needs exactly one row for 7, which is found through the horse_id column.
      Run (() => Assert.Equal ("Bess", new HorseDAO (Stable ()).SelectOne (7, null).Single ().Name));
      }

    [Fact]
    public void TheWhereClauseForAnEntitysKeysFindsRenamedColumns ()
      {
      Run (() => {
        HorseDAO lDAO = new HorseDAO (Stable ());
        Assert.Equal ("Dobbin", lDAO.SelectUsingWhereClause (lDAO.GetWhereClauseForPrimaryKeys (new Horse { Id = 6 })).Single ().Name);
      });
      }

    [Fact]
    public void SelectArgsMustFitTheSelectMethodsSelectArgsAttribute ()
      {
      // Source turns "category=Tools" into the Category where parameter, so SelectAll has a filter
      // it must refuse. In the paged call, a maximum of 2 makes Select ask for the total, so " of
      // 12" counts all the rows, not the page.
      Run (() => {
        // SelectAll takes no where clause: the filter is refused, not dropped.
        Exception lError = Assert.Throws<ArgumentException> (() => Select (Source ("category=Tools", s => s.SelectMethod = "SelectAll")));
        Assert.Contains ("does not support the Where clause", lError.Message);
        // It sorts and pages.
        Assert.Equal ("Rug,Lamp of 12", Select (Source ("", s => s.SelectMethod = "SelectAll"), "Price DESC", 0, 2));
      });
      }

    [Fact]
    public void UpdateMethodRulesHandTheOriginalEntityFirst ()
      {
      Run (() => {
        // The data source gets the subclass as its DAO type, so the view has to read its
        // UpdateMethodRules and call the two-argument Update.
        var lView = View (Source ("", s => s.EntityDAOType = typeof (OriginalFirstProductDAO)));
        // The arguments are keys, new values, old values, then the callback; Rethrow turns a
        // reported error into a thrown exception, so the test fails on it.
        lView.Update (Values ("ProductID", "4"), Values ("Name", "Hand saw", "Category", "Tools", "Price", "18"), Values ("Name", "Saw", "Category", "Tools", "Price", "18"), Rethrow);
        Assert.Equal ("Saw > Hand saw", OriginalFirstProductDAO.Calls);
        Assert.Equal ("Hand saw", Sql ("SELECT Name FROM Products WHERE ProductID = 4"));
      });
      }

    [Fact]
    public void ACachedQueryLeavesOutARowDeletedAfterItsEntityWasEvicted ()
      {
      Run (() => {
        Assert.Equal ("Hammer,Saw,Screwdriver,Wrench", Select (Source ("category=Tools")));
        var lCache = (OCSharedEntitiesCache<Product, ProductDAO>)new ProductDAO (new ExampleDataContext ()).GetEntityCache ();
        object lId = Sql ("SELECT ProductID FROM Products WHERE Name = 'Wrench'");
        // Evicts only Wrench's entity, keyed by the ProductID read from the table. Nothing here
        // touches the cached query itself.
        lCache.ObjectCache.Remove (lCache.CreateEntityKey (new PrimaryKeyValues { lId }));
        Sql ("DELETE FROM Products WHERE ProductID = " + lId);
        Assert.Equal ("Hammer,Saw,Screwdriver", Select (Source ("category=Tools")));
      });
      }

    [Fact]
    public void ARestoredFilterExpressionContainerFindsItsDataSourceToSort ()
      {
      Run (() => {
        EntityDAODataSource lSource = Source ("");
        // The restored container is expected to find its source through the page set as the
        // current handler.
        HttpContext.Current.Handler = lSource.Page;
        var lFormatter = new BinaryFormatter ();
        var lStream = new MemoryStream ();
        lFormatter.Serialize (lStream, new FilterExpressionContainer (lSource));
        lStream.Position = 0;
        var lRestored = (FilterExpressionContainer)lFormatter.Deserialize (lStream);
        lRestored.MergeSortExpression ("Name DESC");
        Assert.Same (lSource, lRestored.DataSource);
      });
      }

    [Fact]
    public void SmartParameterDataNamesTheParameterItBuilds ()
      {
      Run (() => {
        Parameter lParameter = new SmartParameterData ("Category", SourceForParameterValue.QueryString) { Value = "category" }.GetParameter (null);
        Assert.Equal ("Category=category", lParameter.Name + "=" + ((QueryStringParameter)lParameter).QueryStringField);
      });
      }

    [Fact]
    public void SelectArgsOfAnUnpagedSelectHaveNoPaging ()
      {
      Run (() => Assert.False (new SelectArgs (Source (""), new DataSourceSelectArguments ()).HasPaging));
      }

    [Fact]
    public void AMissingEntityTypeOrEntityDAOIsReported ()
      {
      Run (() => {
        Assert.Contains ("EntityType property", Assert.Throws<ArgumentException> (() => Source ("", (Type)null)).Message);
        Assert.Contains ("EntityDAOTypeAttribute", Assert.ThrowsAny<Exception> (() => Source ("", typeof (ProductWithoutDAO))).Message);
      });
      }
    }
  }
