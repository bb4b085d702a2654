// Stand-in for SQL Server: no SQL Server can be had here, so the SqlCommand text and SqlParameter
// values that ADOEntityDAO builds run on the SQLite database that its connection string names
// (Mono.Data.Sqlite, e.g. "Data Source=|DataDirectory|Example.db").
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;
using GarlaNia.DataSources.EntityDAO;

namespace SqlServerOnSqlite {
  /// <summary>
  /// An ADOEntityDAO that keeps building its SQL Server commands and runs them on SQLite.
  /// </summary>
  /// <typeparam name="TEntity">The entity class.</typeparam>
  public abstract class SqliteADOEntityDAO<TEntity> : ADOEntityDAO<TEntity>
                                                  where TEntity : class, new() {
    public SqliteADOEntityDAO (object pDataContext) :
      base (pDataContext) {
    }

    protected override int ExecuteNonQuery (DbCommand pDbCommand) {
      using (SqliteConnection lConnection = new SqliteConnection (ConnectionString)) {
        lConnection.Open ();
        return ToSqliteCommand (pDbCommand, lConnection).ExecuteNonQuery ();
      }
    }

    protected override DataTable ExecuteQuery (DbCommand pDbCommand) {
      using (SqliteConnection lConnection = new SqliteConnection (ConnectionString)) {
        lConnection.Open ();
        SqliteDataAdapter lAdapter = new SqliteDataAdapter (ToSqliteCommand (pDbCommand, lConnection));
        DataTable lDataTable = new DataTable (TableName);
        lAdapter.Fill (lDataTable);
        return lDataTable;
      }
    }

    /// <summary>
    /// Copies the command's text and its parameters' names and values onto a SQLite command.
    /// </summary>
    private static SqliteCommand ToSqliteCommand (DbCommand pDbCommand, SqliteConnection pConnection) {
      SqliteCommand lCommand = new SqliteCommand (pDbCommand.CommandText, pConnection);
      foreach (DbParameter lParameter in pDbCommand.Parameters) {
        lCommand.Parameters.Add (new SqliteParameter (lParameter.ParameterName, lParameter.Value ?? DBNull.Value));
      }
      return lCommand;
    }
  }
}
