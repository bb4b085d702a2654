/*
 * Drives EntityDAODataSource's select, insert, update and delete against a seeded product table
 * and checks the outcome with direct SQL. Each test runs its body through Run. Source, View,
 * Select, Values, Sql and Rethrow come from ExampleDomain.
 */
using System;
using GarlaNia.DataSources;
using GarlaNia.DataSources.EntityCache;
using GarlaNia.DataSources.Example;
using Xunit;
using static BackEnd.Tests.EntityDAO.ExampleDomain;

namespace BackEnd.Tests.EntityDAO
  {
  /// <summary>
  /// The example page's jobs, through EntityDAODataSource's view and the ADOEntityDAO on the
  /// SqlServerOnSqlite stand-in, each in its own AppDomain and database (ExampleDomain).
  /// </summary>
  public class EntityDAODataSourceTests
    {
    [Fact]
    public void SelectFiltersByTheQueryStringSortsAndPages ()
      {
      Run (() => {
        EntityDAODataSource lSource = Source ("category=Tools");
        Assert.Equal ("Hammer,Wrench of 4", Select (lSource, "Price DESC", 1, 2));
        // A GridView binds twice in a request; the second select counts anew.
        Assert.Equal ("Hammer,Wrench of 4", Select (lSource, "Price DESC", 1, 2));
        // An empty query string applies no category filter, so the count covers all 12 seeded rows
        // rather than the 4 in Tools.
        Assert.Equal ("Clock,Gloves of 12", Select (Source (""), "", 0, 2));
      });
      }

    [Fact]
    public void InsertRaisesDataChangingAndDataChanged ()
      {
      Run (() => {
        EntityDAODataSource lSource = Source ("");
        string lLog = "";
        // The handler cancels the change for the name Nothing, so that row gets a changing entry
        // but no changed entry and is not written. The table grows from 12 to 13 rows by Chisel
        // alone.
        lSource.DataChanging += (s, e) => { lLog += "changing " + ((Product)e.Entity).Name + ";"; e.Cancel = ((Product)e.Entity).Name == "Nothing"; };
        lSource.DataChanged += (s, e) => lLog += "changed " + e.Operation + ";";
        View (lSource).Insert (Values ("Name", "Chisel", "Category", "Tools", "Price", "7.25"), Rethrow);
        View (lSource).Insert (Values ("Name", "Nothing", "Category", "Tools", "Price", "1"), Rethrow);
        Assert.Equal ("changing Chisel;changed Insert;changing Nothing;", lLog);
        Assert.Equal ("Tools 7.25", Sql ("SELECT Category || ' ' || Price FROM Products WHERE Name = 'Chisel'"));
        Assert.Equal (13L, Sql ("SELECT COUNT(*) FROM Products"));
      });
      }

    [Fact]
    public void UpdateWritesTheEditedRow ()
      {
      Run (() => {
        // Update is given the key, the new values and the old values; only ProductID 4 changes,
        // and ProductID 1, also in Tools, keeps its name.
        View (Source ("category=Tools")).Update (Values ("ProductID", "4"), Values ("Name", "Hand saw", "Category", "Tools", "Price", "19.5"), Values (), Rethrow);
        Assert.Equal ("Hand saw 19.5", Sql ("SELECT Name || ' ' || Price FROM Products WHERE ProductID = 4"));
        Assert.Equal ("Hammer", Sql ("SELECT Name FROM Products WHERE ProductID = 1"));
      });
      }

    [Fact]
    public void DeleteRemovesTheRow ()
      {
      Run (() => {
        // Delete is given the key and the row's old values; 12 rows less ProductID 3 leaves 11.
        View (Source ("")).Delete (Values ("ProductID", "3"), Values ("Name", "Wrench", "Category", "Tools", "Price", "9.9"), Rethrow);
        Assert.Equal (0L, Sql ("SELECT COUNT(*) FROM Products WHERE ProductID = 3"));
        Assert.Equal (11L, Sql ("SELECT COUNT(*) FROM Products"));
      });
      }

    [Fact]
    public void EntityCacheServesRepeatedSelectsUntilTheDataChanges ()
      {
      Run (() => {
        Assert.Equal ("Clock,Gloves of 12", Select (Source (""), "", 0, 2));
        // Direct SQL bypasses the data source, so the next select still shows Clock until the
        // insert through the view makes the Product select read anew. The later direct rename to
        // Apron likewise stays hidden until ClearByEntityType empties the Product cache for
        // ExampleDataContext.
        Sql ("UPDATE Products SET Name = 'Alarm clock' WHERE ProductID = 12");
        Assert.Equal ("Clock,Gloves of 12", Select (Source (""), "", 0, 2));
        View (Source ("")).Insert (Values ("Name", "Axe", "Category", "Tools", "Price", "30"), Rethrow);
        Assert.Equal ("Alarm clock,Axe of 13", Select (Source (""), "", 0, 2));
        Sql ("UPDATE Products SET Name = 'Apron' WHERE ProductID = 8");
        Assert.Equal ("Alarm clock,Axe of 13", Select (Source (""), "", 0, 2));
        EntityCacheManager.ClearByEntityType<Product> (typeof (ExampleDataContext));
        Assert.Equal ("Alarm clock,Apron of 13", Select (Source (""), "", 0, 2));
      });
      }

    [Fact]
    public void SmartParametersTakeTheirValuesFromTheRequest ()
      {
      Run (() => {
        // SmartSelectParameter feeds SelectOne's key; SelectOne takes no paging, so none is applied.
        EntityDAODataSource lSource = Source ("id=3", s => {
          s.SelectMethod = "SelectOne";
          s.SelectParameters.Add (new SmartSelectParameter ("ProductID", SourceForParameterValue.QueryString, "id"));
        });
        // The key 3 comes from the query string's id, so SelectOne yields only Wrench with a count
        // of 1, and the paging arguments 1 and 5 do not cut it away.
        Assert.Equal ("Wrench of 1", Select (lSource, "", 1, 5));
        // SmartWhereParameter: a QueryStringParameter typed from the column, with no default.
        var lWhere = lSource.WhereParameters[0];
        Assert.Equal ("Category String 30", lWhere.Name + " " + lWhere.DbType + " " + lWhere.Size);
        Assert.Equal ("category", ((System.Web.UI.WebControls.QueryStringParameter)lWhere).QueryStringField);
        Assert.Null (lWhere.DefaultValue);
      });
      }
    }
  }
