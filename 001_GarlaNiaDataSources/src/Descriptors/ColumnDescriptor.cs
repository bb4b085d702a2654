using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using GarlaNia.DataSources.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GarlaNia.DataSources.Descriptors
{
  /// <summary>Describes a column in the database. Created by entity descriptors.</summary>
  /// <remarks>
  /// Operates a full replacement for ColumnAttribute and works differently. 
  /// 
  /// This design caches some data and must be treated as an object to avoid excessiver performance
  /// overhead
  /// </remarks>
  public struct ColumnDescriptor
  {
    #region Constructor
    /// <summary>Constructor when using ColumnDbInfoAttribute, which is for a SQL class like FormsToDB, where we store information about the column</summary>
    /// <param name="pColumnDbInfoAttribute"></param>
    /// <param name="pPropertyInfo"></param>
    /// <param name="pOwner"></param>
    public ColumnDescriptor(ColumnDbInfoAttribute pColumnDbInfoAttribute, PropertyInfo pPropertyInfo, BaseEntityDescriptor pOwner)
    {
      // Every constructor must assign all fields before calling UpdateMaxLength, as a struct
      // requires; that call needs fColumnName and fOwner already set.
      fPropertyInfo = pPropertyInfo;
      fIsPrimaryKey = pColumnDbInfoAttribute.IsPrimaryKey;
      fColumnName = pColumnDbInfoAttribute.ColumnName;
      if (String.IsNullOrEmpty(fColumnName))
        fColumnName = pPropertyInfo.Name;
      fIsDbGenerated = pColumnDbInfoAttribute.IsDbGenerated;
      if (pColumnDbInfoAttribute.HasSqlDbType)
        fSqlDbType = pColumnDbInfoAttribute.SqlDbType;
      else
        fSqlDbType = null;
      if (pColumnDbInfoAttribute.HasDbType)
        fDbType = pColumnDbInfoAttribute.DbType;
      else
        fDbType = null;
      fMaxLength = pColumnDbInfoAttribute.MaxLength;
      fIsNullable = pColumnDbInfoAttribute.IsNullable;
      fIsSortable = pColumnDbInfoAttribute.GetIsSortable();

      fIsReadOnly = !pPropertyInfo.CanWrite;
      fIsCustomProperty = false;
      fAttributeUsed = pColumnDbInfoAttribute;
      fOwner = pOwner;
  
      fConvertedFromSqlDbType = null;

      UpdateMaxLength(pPropertyInfo);
    }

    /// <summary>Constructor when using Linq ColumnAttribute</summary>
    /// <param name="pColumnAttribute"></param>
    /// <param name="pPropertyInfo"></param>
    /// <param name="pOwner"></param>
    public ColumnDescriptor(ColumnAttribute pColumnAttribute, PropertyInfo pPropertyInfo, BaseEntityDescriptor pOwner)
    {
      fPropertyInfo = pPropertyInfo;
      fIsPrimaryKey = pColumnAttribute.IsPrimaryKey;
      fColumnName = pColumnAttribute.Name;
      if (String.IsNullOrEmpty(fColumnName))
        fColumnName = pPropertyInfo.Name;
      fIsDbGenerated = pColumnAttribute.IsDbGenerated;
      // ColumnAttribute.DbType contains the SqlDbType but as a string with 'function' metadata too. This code converts it to the equivalent SqlDbType enum
      fSqlDbType = ConvertStringToSqlDbType(pColumnAttribute.DbType);
      // ColumnAttribute doesn't contain a DbType but as a string with 'function' metadata too.
      fDbType = null;
      // For example "NVarChar(50)" gives 50; "NVarChar(max)" and non-text types give 0.
      fMaxLength = ProcessMaxLength(pColumnAttribute.DbType);
      fIsNullable = pColumnAttribute.CanBeNull;
      if (fSqlDbType.HasValue)
        fIsSortable = Misc.GetIsSortable(fSqlDbType.Value, fMaxLength);
      else
        fIsSortable = false;      // unknown column type

      fIsReadOnly = !pPropertyInfo.CanWrite;
      fIsCustomProperty = false;
      fAttributeUsed = pColumnAttribute;
      fOwner = pOwner;
      fConvertedFromSqlDbType = null;

      UpdateMaxLength(pPropertyInfo);
    }

    /// <summary>Constructor when using CalculatedColumnDbInfoAttribute, which is for a SQL class like FormsToDB, where we store information about the custom calculated column</summary>
    /// <param name="pCalculatedColumnDbInfoAttribute"></param>
    /// <param name="pPropertyInfo"></param>
    /// <param name="pOwner"></param>
    public ColumnDescriptor(CalculatedColumnDbInfoAttribute pCalculatedColumnDbInfoAttribute, PropertyInfo pPropertyInfo, BaseEntityDescriptor pOwner)
    {
      fPropertyInfo = pPropertyInfo;
      fIsPrimaryKey = false;
      fColumnName = pPropertyInfo.Name;
      fIsDbGenerated = false;
      if (pCalculatedColumnDbInfoAttribute.HasSqlDbType)
        fSqlDbType = pCalculatedColumnDbInfoAttribute.SqlDbType;
      else
        fSqlDbType = null;
      if (pCalculatedColumnDbInfoAttribute.HasDbType)
        fDbType = pCalculatedColumnDbInfoAttribute.DbType;
      else
        fDbType = null;
      fMaxLength = 0;
      fIsNullable = pCalculatedColumnDbInfoAttribute.IsNullable;
      fIsSortable = pCalculatedColumnDbInfoAttribute.GetIsSortable();

      fIsReadOnly = true;
      fIsCustomProperty = true;
      fAttributeUsed = pCalculatedColumnDbInfoAttribute;
      fOwner = pOwner;
      fConvertedFromSqlDbType = null;

      UpdateMaxLength(pPropertyInfo);
    }

    /// <summary>Constructor when not using attributes at all and providing all data to fill all fields.</summary>
    public ColumnDescriptor(String pColumnName, bool pIsDbGenerated, bool pIsPrimaryKey, DbType pDbType, int pMaxLength, bool pIsNullable, bool pIsSortable, bool pIsReadOnly, bool pIsCustomProperty, PropertyInfo pPropertyInfo, BaseEntityDescriptor pOwner)
    {
      fPropertyInfo = pPropertyInfo;
      fIsPrimaryKey = pIsPrimaryKey;
      fColumnName = pColumnName;
      if (String.IsNullOrEmpty(fColumnName))
        fColumnName = pPropertyInfo.Name;
      fIsDbGenerated = pIsDbGenerated;
      fDbType = pDbType;
      fSqlDbType = null;
      fMaxLength = pMaxLength;
      fIsNullable = pIsNullable;
      fIsSortable = pIsSortable;

      // A column is read-only if the caller says so or if the property has no setter.
      fIsReadOnly = pIsReadOnly || !pPropertyInfo.CanWrite;
      fIsCustomProperty = pIsCustomProperty;
      fAttributeUsed = null;
      fOwner = pOwner;
      fConvertedFromSqlDbType = null;

      UpdateMaxLength(pPropertyInfo);
    }
    #endregion

    #region Helper Methods used by the Constructor
    // If fMaxLength is 0, look for the StringLengthAttribute associated with this column.
    private void UpdateMaxLength(PropertyInfo pPropertyInfo)
    {
      // A length of zero means unknown; only then is StringLengthAttribute consulted.
      if (fMaxLength == 0)
      { // see if it was defined by StringLengthAttribute
        StringLengthAttribute lAttribute = Owner.GetCustomAttribute<StringLengthAttribute>(pPropertyInfo.Name);
        if (lAttribute != null)
          fMaxLength = lAttribute.MaximumLength;
      }
    }

    #endregion
    #region Properties
    /// <summary>The EntityDescriptor that owns this ColumnDescriptor</summary>
    public BaseEntityDescriptor Owner { get { return fOwner; } }

    /// <summary>Set to the attribute used to generate this for the SQL EntityDAOs, such as FormsToDB</summary>
    public ColumnDbInfoAttribute ColumnDbInfoAttribute { get { return fAttributeUsed as ColumnDbInfoAttribute; } }
    /// <summary>Set to the attribute used to generate this for the LINQ objects, such as SampleDataContext</summary>
    public ColumnAttribute ColumnAttribute { get { return fAttributeUsed as ColumnAttribute; } }
    /// <summary>Set to the attribute used to generate this for the SQL EntityDAOs's calculated columns, such as FormsToDB</summary>
    public CalculatedColumnDbInfoAttribute CalculatedColumnDbInfoAttribute { get { return fAttributeUsed as CalculatedColumnDbInfoAttribute; } }
    public PropertyInfo PropertyInfo { get { return fPropertyInfo; } }
    public String ColumnName { get { return fColumnName; } }
    public bool IsPrimaryKey { get { return fIsPrimaryKey; } }
    public bool IsDbGenerated { get { return fIsDbGenerated; } }
    public SqlDbType? SqlDbType { get { return fSqlDbType; } }
    public DbType? DbType { get { return fDbType; } }
    public int MaxLength { get { return fMaxLength; } }
    public bool IsNullable { get { return fIsNullable; } }
    public bool IsSortable { get { return fIsSortable; } }
    /// <summary>True if it can't be written to</summary>
    public bool IsReadOnly { get { return fIsReadOnly; } }
    /// <summary>True for properties which were created by the user since they have CalculatedDbInfoAttribute.</summary>
    public bool IsCustomProperty { get { return fIsCustomProperty; } }
    /// <summary>This works of DbType if avialable, or by converting SqlDbType</summary>
    public DbType GetActualDbType()
    {
      if (fDbType.HasValue)
        return fDbType.Value;

      if (fSqlDbType.HasValue)
      {
        // The conversion result is stored in the struct itself, so a copy of the descriptor, such
        // as a foreach variable or a nullable's Value, caches it only on that copy.
        if (!fConvertedFromSqlDbType.HasValue)
        {
          // SqlParameter performs the SqlDbType to DbType mapping; the parameter exists only for
          // that purpose.
          SqlParameter lHelperParameter = new SqlParameter("", fSqlDbType.Value);
          fConvertedFromSqlDbType = lHelperParameter.DbType;
        }
        return fConvertedFromSqlDbType.Value;
      }
      // can't convert so assume Object, which ADO.NET will figure out at run time.
      return System.Data.DbType.Object;
    }
    #endregion

    #region Fields
    private BaseEntityDescriptor fOwner;
    private Attribute fAttributeUsed;
    private PropertyInfo fPropertyInfo;
    private String fColumnName;
    private bool fIsPrimaryKey;
    private bool fIsDbGenerated;
    private SqlDbType? fSqlDbType;
    private DbType? fDbType;
    private int fMaxLength;
    private bool fIsNullable;
    private bool fIsSortable;
    private bool fIsReadOnly;
    private bool fIsCustomProperty;
    private DbType? fConvertedFromSqlDbType;
    #endregion
    #region Retrieving and Setting Values from an Entity

    /// <summary>Retrieves the associated property from the entity using the object's PropertyInfo</summary>
    public Object GetValue(Object pEntity)
    {
      return PropertyInfo.GetValue(pEntity, null);
    }

    /// <summary>Sets the associated property of the entity using the object's PropertyInfo</summary>
    public void SetValue(Object pEntity, Object pPrimaryKeyValue)
    {
      PropertyInfo.SetValue(pEntity, pPrimaryKeyValue, null);
    }
    #endregion

    #region Helper methods used by the constructor
    /// <summary>
    /// This captures the leading letters only, so anything after them, such as size or NOT NULL, is
    /// dropped before the enum parse.
    /// </summary>
    private static Regex fDbTypeRegEx = new Regex(@"^(?<name>[A-Za-z]*)");
    /// <summary>The DbType in the SQL Column Attribute may contain 'function' metadata like (max) or (30). This method tossess it out.</summary>
    private static SqlDbType? ConvertStringToSqlDbType(String pDbType)
    {
      if (pDbType == null)
        return null;

      Match lFieldMatch = fDbTypeRegEx.Match(pDbType);
      if (lFieldMatch != null && lFieldMatch.Success)
      {
        try
        { // Must throw away any function metadata in pDbType
          // Enum.Parse is case-sensitive here, so "nvarchar" fails and yields null.
          return ((SqlDbType)Enum.Parse(typeof(SqlDbType), lFieldMatch.Groups["name"].Value));
        }
        catch (Exception)
        {
          return null;
        }
      }
      else
        return null;

    }

    /// <summary>
    /// The match is not anchored and ignores case, so it finds a length anywhere in the string, for
    /// example in "varchar(20) NOT NULL".
    /// </summary>
    private static Regex fVarCharRegEx = new Regex(@"((NChar)|(Char)|(NVarChar)|(VarChar))\((?<length>[0-9]+)\)", RegexOptions.IgnoreCase);
    internal static int ProcessMaxLength(String pDbType)
    {
      if (pDbType == null)
        return 0;

      Match lFieldMatch = fVarCharRegEx.Match(pDbType);
      if (lFieldMatch.Success)
        return Int32.Parse(lFieldMatch.Groups["length"].Value, System.Globalization.CultureInfo.InvariantCulture);
      else
        return 0;
    }
    #endregion
    #region Methods

    /// <summary>Retrives an CustomAttribute for this item's column</summary>
    /// <typeparam name="T">The CustomAttribute class to retrieve</typeparam>
    public T GetCustomAttribute<T>()
    {
      return Owner.GetCustomAttribute<T>(PropertyInfo.Name);
    }
    #endregion
  }
}
