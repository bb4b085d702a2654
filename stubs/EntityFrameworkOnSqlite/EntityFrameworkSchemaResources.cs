// Stand-in for the Entity Framework 4 store on SQL Server: EF4 runs on SQLite through
// System.Data.SQLite. Mono's System.Data.Entity ships without its embedded schema resources
// (System.Data.Resources.*.xsd, the provider manifest schema, the canonical functions), so no
// ObjectContext can load a model; Register hands the same resources over from the EntityFramework
// package's EntityFramework.dll. It also loads System.Data.SQLite's native SQLite.Interop.dll
// (x86-64 Linux only) so that its SQLite and the system's libsqlite3 (Mono.Data.Sqlite) can share
// one process: each is bound to its own functions before Mono loads either one globally. And it
// makes sure DbProviderFactories knows the "System.Data.SQLite" store provider: an application
// names it in its config (<system.data>), but outside an ASP.NET host, once System.Web has been
// used (a Page created), Mono reads config from its web configuration, which lacks it.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EntityFrameworkOnSqlite
  {
  /// <summary>
  /// Call Register once at start-up (as Application_Start would) before the first ObjectContext.
  /// </summary>
  public static class EntityFrameworkSchemaResources
    {
    private const int cRtldNow = 2, cRtldGlobal = 0x100, cRtldDeepBind = 8;
    private static Assembly fResources;

    [DllImport ("libc", EntryPoint = "dlopen")]
    private static extern IntPtr DlOpen (string pFileName, int pFlags);

    public static void Register ()
      {
      lock (typeof (EntityFrameworkSchemaResources))
        {
        if (fResources != null)
          return;
        // CodeBase, not Location: a shadow-copied assembly sits apart from the package files.
        string lDirectory = Path.GetDirectoryName (new Uri (typeof (EntityFrameworkSchemaResources).Assembly.CodeBase).LocalPath);
        DlOpen ("libsqlite3.so.0", cRtldNow | cRtldGlobal);
        DlOpen (Path.Combine (lDirectory, "SQLite.Interop.dll"), cRtldNow | cRtldDeepBind);
        fResources = Assembly.LoadFrom (Path.Combine (lDirectory, "EntityFramework.dll"));
        AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
        if (DbProviderFactories.GetFactoryClasses ().Select ("InvariantName = 'System.Data.SQLite'").Length == 0)
          {
          DataTable lTable = (DataTable)typeof (DbProviderFactories).GetField ("_providerTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null);
          lTable.Rows.Add ("SQLite Data Provider", ".NET Framework Data Provider for SQLite", "System.Data.SQLite", "System.Data.SQLite.SQLiteFactory, System.Data.SQLite");
          }
        }
      }

    private static Assembly OnResourceResolve (object pSender, ResolveEventArgs pArgs)
      {
      if (pArgs.Name.StartsWith ("System.Data.Resources.", StringComparison.Ordinal) && fResources.GetManifestResourceInfo (pArgs.Name) != null)
        return fResources;
      return null;
      }
    }
  }
