using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using GarlaNia.DataSources;
using GarlaNia.DataSources.Example;
using Mono.Data.Sqlite;

namespace BackEnd.Tests.EntityDAO
  {
  /// <summary>
  /// Runs a test body in an AppDomain of its own, on a fresh copy of the example's database, with
  /// the example page's EntityDAODataSource (001_GarlaNiaDataSources/example/Default.aspx). There
  /// System.Web's configuration, which takes over ConfigurationManager once a page runs, gets an
  /// application path and the example's "Example" connection string; other tests keep theirs.
  /// </summary>
  public static class ExampleDomain
    {
    public static readonly string ExampleDir = Path.GetFullPath (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "../../../../../001_GarlaNiaDataSources/example"));

    public static void Run (CrossAppDomainDelegate pBody)
      {
      string lData = Path.Combine (Path.GetTempPath (), "ExampleDomain" + Guid.NewGuid ().ToString ("N"));
      Directory.CreateDirectory (lData);
      AppDomain lDomain = AppDomain.CreateDomain (lData, null, AppDomain.CurrentDomain.SetupInformation);
      try
        {
        lDomain.SetData (".appPath", ExampleDir + "/");
        lDomain.SetData (".appVPath", "/");
        lDomain.SetData ("DataDirectory", lData + "/");
        lDomain.DoCallBack (Setup);
        lDomain.DoCallBack (pBody);
        }
      finally
        {
        // Not unloaded: unloading these domains one after another crashed Mono's test host.
        Directory.Delete (lData, true);
        }
      }

    private static void Setup ()
      {
      WebConfigurationManager.GetSection ("connectionStrings");
      ConfigurationManager.ConnectionStrings.Add (new ConnectionStringSettings ("Example", "Data Source=|DataDirectory|Example.db", "System.Data.SqlClient"));
      Sql (File.ReadAllText (Path.Combine (ExampleDir, "Example.sql")));
      }

    /// <summary>Runs SQL on the example's database behind the DAO's back; returns the first value.</summary>
    public static object Sql (string pSql)
      {
      using (SqliteConnection lConnection = new SqliteConnection (ConfigurationManager.ConnectionStrings["Example"].ConnectionString))
        {
        lConnection.Open ();
        return new SqliteCommand (pSql, lConnection).ExecuteScalar ();
        }
      }

    public static EntityDAODataSource Source (string pQuery, Action<EntityDAODataSource> pConfigure = null)
      {
      return Source (pQuery, typeof (Product), pConfigure);
      }

    /// <summary>
    /// A request for Default.aspx?pQuery: its page with the data source set up as the markup sets
    /// it (pConfigure may change that), taken through OnInit and the page's LoadComplete. The types
    /// are given as types: without a hosted application BuildManager resolves no type names.
    /// </summary>
    public static EntityDAODataSource Source (string pQuery, Type pEntityType, Action<EntityDAODataSource> pConfigure = null)
      {
      HttpContext.Current = new HttpContext (new HttpRequest ("Default.aspx", "http://127.0.0.1/Default.aspx", pQuery), new HttpResponse (TextWriter.Null));
      Page lPage = new Page ();
      EntityDAODataSource lSource = new EntityDAODataSource { ID = "ProductsSource", DataContextType = typeof (ExampleDataContext), AutoGenerateWhereClause = true };
      if (pEntityType != null) lSource.EntityType = pEntityType;
      lSource.WhereParameters.Add (new SmartWhereParameter ("Category", SourceForParameterValue.QueryString, "category") { Name = "Category" });
      if (pConfigure != null) pConfigure (lSource);
      lPage.Controls.Add (lSource);
      Raise (lSource, typeof (Control), "OnInit");
      Raise (lPage, typeof (Page), "OnLoadComplete");
      return lSource;
      }

    private static void Raise (object pTarget, Type pType, string pMethod)
      {
      try
        {
        pType.GetMethod (pMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke (pTarget, new object[] { EventArgs.Empty });
        }
      catch (TargetInvocationException e)
        {
        ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
        }
      }

    public static DataSourceView View (EntityDAODataSource pSource)
      {
      return ((IDataSource)pSource).GetView ("DefaultView");
      }

    /// <summary>Selects as a GridView does; gives "Name,Name,... of TotalRowCount".</summary>
    public static string Select (EntityDAODataSource pSource, string pSort = "", int pStart = 0, int pMaximum = 0)
      {
      DataSourceSelectArguments lArguments = new DataSourceSelectArguments (pSort, pStart, pMaximum) { RetrieveTotalRowCount = pMaximum > 0 };
      string lNames = null;
      View (pSource).Select (lArguments, pData => lNames = String.Join (",", pData.Cast<Product> ().Select (p => p.Name)));
      return lNames + (lArguments.RetrieveTotalRowCount ? " of " + lArguments.TotalRowCount : "");
      }

    public static OrderedDictionary Values (params object[] pNamesAndValues)
      {
      OrderedDictionary lValues = new OrderedDictionary ();
      for (int i = 0; i < pNamesAndValues.Length; i += 2) lValues.Add (pNamesAndValues[i], pNamesAndValues[i + 1]);
      return lValues;
      }

    /// <summary>Throws what the view's operation reports, as a bound control would show it.</summary>
    public static bool Rethrow (int pAffected, Exception pException)
      {
      if (pException != null) ExceptionDispatchInfo.Capture (pException).Throw ();
      return true;
      }
    }
  }
