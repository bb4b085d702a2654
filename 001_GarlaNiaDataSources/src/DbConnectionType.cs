/*
 * Names three database connection kinds: Sql, OleDb and Unknown.
 */
namespace GarlaNia.DataSources {
  public enum DbConnectionType
  {
    /// <summary>
    /// Sql is the zero value, so a default instance reads Sql.
    /// </summary>
    Sql, OleDb, Unknown
  }
}
