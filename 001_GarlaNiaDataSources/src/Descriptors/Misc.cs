using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;
using GarlaNia.DataSources.Attributes;

namespace GarlaNia.DataSources.Descriptors
{
  /// <summary>
  /// Helpers shared by the descriptors, the EntityDAOs, the data contexts and the data source.
  /// </summary>
  public static class Misc
  {
    #region Connection strings
    /// <summary>
    /// Returns the connection string of that name from the ConnectionStrings section of the
    /// web.config or app.config, and the type of connection its providerName asks for.
    /// </summary>
    /// <param name="pConnectionStringName">The name attribute of the connection string.</param>
    /// <param name="pDbConnectionType">Sql for System.Data.SqlClient or no providerName, OleDb for
    /// System.Data.OleDb, otherwise Unknown.</param>
    /// <exception cref="ArgumentException">No connection string has that name.</exception>
    public static string GetConnectionString(string pConnectionStringName, out DbConnectionType pDbConnectionType)
    {
      ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings[pConnectionStringName];
      if (lSettings == null)
        throw new ArgumentException("The ConnectionStrings section of the web.config or app.config has no connection string named [" + pConnectionStringName + "].");
      string lProviderName = lSettings.ProviderName;
      if (string.IsNullOrEmpty(lProviderName) || string.Equals(lProviderName, "System.Data.SqlClient", StringComparison.OrdinalIgnoreCase))
        pDbConnectionType = DbConnectionType.Sql;
      else if (string.Equals(lProviderName, "System.Data.OleDb", StringComparison.OrdinalIgnoreCase))
        pDbConnectionType = DbConnectionType.OleDb;
      else
        pDbConnectionType = DbConnectionType.Unknown;
      return lSettings.ConnectionString;
    }
    #endregion

    #region Property values
    /// <summary>
    /// Assigns the value to the property of the entity, converted to the property's type. Strings,
    /// as posted by a form, are converted with the current culture; null, DBNull and, for
    /// non-string properties, an empty string assign null or the type's default value; other
    /// values, as read from a database, are converted with the invariant culture.
    /// </summary>
    public static void ApplyValueToPropertyInfo(object pEntity, PropertyInfo pPropertyInfo, object pValue)
    {
      pPropertyInfo.SetValue(pEntity, ConvertValue(pValue, pPropertyInfo.PropertyType), null);
    }

    private static object ConvertValue(object pValue, Type pType)
    {
      Type lType = Nullable.GetUnderlyingType(pType) ?? pType;
      string lString = pValue as string;
      if (pValue == null || pValue is DBNull || (lString != null && lString.Length == 0 && lType != typeof(string)))
        return pType.IsValueType && Nullable.GetUnderlyingType(pType) == null ? Activator.CreateInstance(pType) : null;
      if (lType.IsInstanceOfType(pValue))
        return pValue;
      if (lString != null)
        return TypeDescriptor.GetConverter(lType).ConvertFromString(null, CultureInfo.CurrentCulture, lString);
      if (lType.IsEnum)
        return Enum.ToObject(lType, pValue);
      if (pValue is IConvertible && typeof(IConvertible).IsAssignableFrom(lType))
        return Convert.ChangeType(pValue, lType, CultureInfo.InvariantCulture);
      return TypeDescriptor.GetConverter(lType).ConvertFrom(null, CultureInfo.InvariantCulture, pValue);
    }
    #endregion

    #region Controls
    /// <summary>
    /// Finds the EntityDAODataSource with that UniqueID on the page that handles the current
    /// request. Returns null when there is none.
    /// </summary>
    public static EntityDAODataSource GetFromUniqueID(string pUniqueID)
    {
      Page lPage = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
      if (lPage == null) return null;
      return lPage.FindControl(pUniqueID) as EntityDAODataSource;
    }
    #endregion

    #region Sorting
    /// <summary>
    /// True for numeric, date, time and boolean types, and for strings that have a maximum length
    /// (neither 0, which is unknown, nor int.MaxValue, which is unbounded).
    /// </summary>
    public static bool GetIsSortable(DbType pDbType, int pMaxLength)
    {
      switch (pDbType)
      {
        case DbType.AnsiString:
        case DbType.AnsiStringFixedLength:
        case DbType.String:
        case DbType.StringFixedLength:
          return pMaxLength > 0 && pMaxLength < int.MaxValue;
        case DbType.Binary:
        case DbType.Guid:
        case DbType.Object:
        case DbType.Xml:
          return false;
        default:
          return true;
      }
    }

    /// <summary>
    /// True for numeric, date, time and bit types, and for char and varchar types that have a
    /// maximum length. Text, binary, image, xml and other special types are not sortable.
    /// </summary>
    public static bool GetIsSortable(SqlDbType pSqlDbType, int pMaxLength)
    {
      switch (pSqlDbType)
      {
        case SqlDbType.Char:
        case SqlDbType.NChar:
        case SqlDbType.VarChar:
        case SqlDbType.NVarChar:
          return pMaxLength > 0 && pMaxLength < int.MaxValue;
        case SqlDbType.BigInt:
        case SqlDbType.Bit:
        case SqlDbType.Date:
        case SqlDbType.DateTime:
        case SqlDbType.DateTime2:
        case SqlDbType.DateTimeOffset:
        case SqlDbType.Decimal:
        case SqlDbType.Float:
        case SqlDbType.Int:
        case SqlDbType.Money:
        case SqlDbType.Real:
        case SqlDbType.SmallDateTime:
        case SqlDbType.SmallInt:
        case SqlDbType.SmallMoney:
        case SqlDbType.Time:
        case SqlDbType.TinyInt:
          return true;
        default:
          return false;
      }
    }
    #endregion

    #region Table names
    /// <summary>
    /// Returns the table name from the TableNameAttribute on the entity class, else on its metadata
    /// class, else on its EntityDAO class. Null when none has it.
    /// </summary>
    /// <param name="pEntityType">The entity class.</param>
    /// <param name="pMetadataClassType">Its metadata class. May be null.</param>
    /// <param name="pEntityDAOType">Its EntityDAO class. May be null.</param>
    public static string GetTableNameFromAttribute(Type pEntityType, Type pMetadataClassType, Type pEntityDAOType)
    {
      foreach (Type lType in new Type[] { pEntityType, pMetadataClassType, pEntityDAOType })
      {
        if (lType == null) continue;
        TableNameAttribute lAttribute = (TableNameAttribute)Attribute.GetCustomAttribute(lType, typeof(TableNameAttribute), true);
        if (lAttribute != null && !string.IsNullOrEmpty(lAttribute.TableName))
          return lAttribute.TableName;
      }
      return null;
    }
    #endregion
  }
}
