// Stand-in for a SQL Server connection under LINQ to SQL: a DbConnection over SQLite (Mono.Data.Sqlite)
// that runs the T-SQL which LINQ to SQL's SqlProvider writes, rewriting what SQLite lacks:
// "SELECT TOP (n) ..." becomes "SELECT ... LIMIT n", and "SELECT CONVERT(Int,SCOPE_IDENTITY())"
// becomes "; SELECT last_insert_rowid()". Hand it to System.Data.Linq.DataContext(IDbConnection).
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace LinqToSqlOnSqlite
  {
  public class SqlServerOnSqliteConnection : DbConnection
    {
    private readonly SqliteConnection fInner;

    public SqlServerOnSqliteConnection (string pConnectionString)
      {
      fInner = new SqliteConnection (pConnectionString);
      }

    public override string ConnectionString { get { return fInner.ConnectionString; } set { fInner.ConnectionString = value; } }
    public override string Database { get { return fInner.Database; } }
    public override string DataSource { get { return fInner.DataSource; } }
    public override string ServerVersion { get { return fInner.ServerVersion; } }
    public override ConnectionState State { get { return fInner.State; } }
    public override void ChangeDatabase (string pDatabaseName) { fInner.ChangeDatabase (pDatabaseName); }
    public override void Open () { fInner.Open (); }
    public override void Close () { fInner.Close (); }
    /// <summary>
    /// The isolation level is ignored here, unlike SqlConnection, which begins the transaction at
    /// the level given.
    /// </summary>
    protected override DbTransaction BeginDbTransaction (IsolationLevel pIsolationLevel) { return new Transaction (this, fInner.BeginTransaction ()); }
    protected override DbCommand CreateDbCommand () { return new Command (this, fInner.CreateCommand ()); }
    protected override void Dispose (bool pDisposing)
      {
      if (pDisposing)
        fInner.Dispose ();
      base.Dispose (pDisposing);
      }

    private static readonly Regex fTop = new Regex (@"^(\s*SELECT\s+)TOP\s*\((\d+)\)\s*", RegexOptions.IgnoreCase);
    private static readonly Regex fIdentity = new Regex (@"\s*SELECT\s+CONVERT\s*\(\s*\w+\s*,\s*SCOPE_IDENTITY\s*\(\s*\)\s*\)", RegexOptions.IgnoreCase);

    /// <summary>
    /// Turns the T-SQL of LINQ to SQL into SQLite's dialect.
    /// </summary>
    public static string ToSqlite (string pSql)
      {
      string lSql = fIdentity.Replace (pSql, "; SELECT last_insert_rowid()");
      Match lTop = fTop.Match (lSql);
      if (lTop.Success)
        lSql = lTop.Groups[1].Value + lSql.Substring (lTop.Length) + " LIMIT " + lTop.Groups[2].Value;
      return lSql;
      }

    private class Transaction : DbTransaction
      {
      private readonly SqlServerOnSqliteConnection fConnection;
      public readonly SqliteTransaction Inner;

      public Transaction (SqlServerOnSqliteConnection pConnection, SqliteTransaction pInner)
        {
        fConnection = pConnection;
        Inner = pInner;
        }

      protected override DbConnection DbConnection { get { return fConnection; } }
      public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
      public override void Commit () { Inner.Commit (); }
      public override void Rollback () { Inner.Rollback (); }
      protected override void Dispose (bool pDisposing)
        {
        if (pDisposing)
          Inner.Dispose ();
        base.Dispose (pDisposing);
        }
      }

    private class Command : DbCommand
      {
      private readonly SqlServerOnSqliteConnection fConnection;
      private readonly SqliteCommand fInner;

      public Command (SqlServerOnSqliteConnection pConnection, SqliteCommand pInner)
        {
        fConnection = pConnection;
        fInner = pInner;
        }

      public override string CommandText { get; set; }
      public override int CommandTimeout { get { return fInner.CommandTimeout; } set { fInner.CommandTimeout = value; } }
      public override CommandType CommandType { get { return fInner.CommandType; } set { fInner.CommandType = value; } }
      public override bool DesignTimeVisible { get; set; }
      public override UpdateRowSource UpdatedRowSource { get { return fInner.UpdatedRowSource; } set { fInner.UpdatedRowSource = value; } }
      /// <summary>
      /// Setting the connection is ignored here, unlike SqlCommand, whose Connection setter moves
      /// the command to that connection; each command stays on the wrapper that made it.
      /// </summary>
      protected override DbConnection DbConnection { get { return fConnection; } set { } }
      protected override DbParameterCollection DbParameterCollection { get { return fInner.Parameters; } }
      protected override DbTransaction DbTransaction { get; set; }
      public override void Cancel () { fInner.Cancel (); }
      /// <summary>
      /// Prepare does nothing here, while SqlCommand.Prepare makes a prepared version of the
      /// command on the server.
      /// </summary>
      public override void Prepare () { }
      protected override DbParameter CreateDbParameter () { return fInner.CreateParameter (); }

      private SqliteCommand Inner ()
        {
        fInner.CommandText = ToSqlite (CommandText);
        fInner.Transaction = DbTransaction == null ? null : ((Transaction)DbTransaction).Inner;
        return fInner;
        }
      protected override DbDataReader ExecuteDbDataReader (CommandBehavior pBehavior) { return Inner ().ExecuteReader (pBehavior); }
      public override int ExecuteNonQuery () { return Inner ().ExecuteNonQuery (); }
      public override object ExecuteScalar () { return Inner ().ExecuteScalar (); }
      protected override void Dispose (bool pDisposing)
        {
        if (pDisposing)
          fInner.Dispose ();
        base.Dispose (pDisposing);
        }
      }
    }
  }
