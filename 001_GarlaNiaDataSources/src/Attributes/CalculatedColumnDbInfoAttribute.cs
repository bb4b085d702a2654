/*
 * Attribute for a property whose value the database computes from an SQL expression. Its type may
 * be given as SqlDbType or DbType; each setter also raises a flag so that an assigned value can be
 * told from the enum default. GetIsSortable uses IsSortable when it is set, else DbType, else
 * SqlDbType, through Misc.GetIsSortable.
 */
using System;
using System.Data;
using System.ComponentModel;

namespace GarlaNia.DataSources.Attributes
{
  /// <summary>
  /// Define properties whose value the database calculates from an SQL expression. The select
  /// command returns the column as "Expression AS PropertyName". The column is read-only.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
  public class CalculatedColumnDbInfoAttribute : Attribute
  {
    #region Properties
    [Description("The SQL expression that calculates the value, such as \"Price * Quantity\".")]
    public String Expression { get; set; }

    /// <summary>
    /// The flag is set only by the setter and marks that a type was assigned, since the enum's
    /// default value is itself a valid member.
    /// </summary>
    private SqlDbType fSqlDbType;
    private bool fHasSqlDbType;

    [Description("The type of the calculated value as known by the SQL database. It is an alternative to DbType.")]
    public SqlDbType SqlDbType
    {
      get { return fSqlDbType; }
      set
      {
        fSqlDbType = value;
        fHasSqlDbType = true;
      }
    }

    internal bool HasSqlDbType
    {
      get { return fHasSqlDbType; }
    }

    private DbType fDbType;
    private bool fHasDbType;

    [Description("The type of the calculated value as known by the SQL database. It is an alternative to SqlDbType.")]
    public DbType DbType
    {
      get { return fDbType; }
      set
      {
        fDbType = value;
        fHasDbType = true;
      }
    }

    internal bool HasDbType
    {
      get { return fHasDbType; }
    }

    [Description("Determines if the calculated value may be null.")]
    public bool IsNullable { get; set; }

    [Description("Determines if the column supports sorting. When unassigned, sorting is determined by the DbType or SqlDbType.")]
    public bool? IsSortable { get; set; }
    #endregion

    #region Constructors
    public CalculatedColumnDbInfoAttribute() { }
    public CalculatedColumnDbInfoAttribute(String pExpression)
    {
      Expression = pExpression;
    }
    #endregion

    #region Methods
    /// <summary>IsSortable when assigned, else determined from DbType, then SqlDbType; false without either.</summary>
    public bool GetIsSortable()
    {
      if (IsSortable.HasValue)
        return IsSortable.Value;
      // DbType is checked first, so it wins when both types are assigned.
      if (HasDbType)
        return Descriptors.Misc.GetIsSortable(DbType, 0);
      if (HasSqlDbType)
        return Descriptors.Misc.GetIsSortable(SqlDbType, 0);
      return false;
    }
    #endregion
  }
}
