using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Web.UI.WebControls;
using System.ComponentModel.DataAnnotations;
using System.Web.DynamicData;
using GarlaNia.DataSources.Descriptors;
using System.Web.UI;
using System.Web;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace GarlaNia.DataSources.EntityDAO
{
  /// <summary>
  /// Define a SQL WHERE clause within the DataSource.
  /// </summary>
  [Serializable]
  public class WhereClause : ISerializable
  {
    #region "Internal Data Structures"

    /// <summary>
    /// Contains the data for a DbParameter object
    /// so REST and LINQ data sources can use it.
    /// </summary>
    [Serializable]
    public class DbParameterData
    {
      public DbParameterData (string pName, DbType pDbType, TypeCode pTypeCode, int pSize, object pValue)
      {
        Name = pName;
        DbType = pDbType;
        TypeCode = pTypeCode;
        Size = pSize;
        Value = pValue;
      }
      public DbParameterData()
      { }
      /// <summary>
      /// Create a new instance of this that takes data from a ColumnDescriptor.
      /// </summary>
      public DbParameterData (string pName, ColumnDescriptor pColumnDescriptor, object pValue)
      {
        Name = pName;
        DbType = pColumnDescriptor.GetActualDbType();
        Size = pColumnDescriptor.MaxLength;
        Value = pValue;
      }

      private string fName;
      public string Name {
        get {
          return fName; 
        }
        set {
          // A null or empty name is ignored and the previous name is kept. Any other name is
          // stored with one leading "@", added if missing, e.g. "Id" becomes "@Id".
          if (! string.IsNullOrEmpty(value)) {
            if (value.StartsWith("@"))
              fName = value;
            else
              fName = "@" + value;
          }
        }
      }
      public DbType DbType { get; set;}
      public TypeCode TypeCode { get; set; }
      public int Size { get; set;  }
      public object Value { get; set;  }

      /// <summary>
      /// Creates an instance of DbParameter and assigns values based upon this instance.
      /// </summary>
      public DbParameter CreateDbParameter (DbConnectionType pDbConnectionType)
      {
        DbParameter result = null;
        switch (pDbConnectionType) {
          case DbConnectionType.Sql: 
            result = new System.Data.SqlClient.SqlParameter (this.Name, this.Value); 
            break;
          case DbConnectionType.OleDb: 
            result = new System.Data.OleDb.OleDbParameter (this.Name, this.Value); 
            break;
          default:
          // Only the SqlClient and OleDb providers are handled; any other connection type throws.
          throw new NotSupportedException ("");
        }
        // DbType.Object means the type was not set, so the provider type is derived from TypeCode
        // instead.
        if (this.DbType != DbType.Object)
          result.DbType = this.DbType;
        else
          result.DbType = Parameter.ConvertTypeCodeToDbType (this.TypeCode);
        result.Size = this.Size;
        return result;
      }
    }
    #endregion

    #region "Constructors"

    public WhereClause()
    {}
    /// <param name="pClause">String SQL WHERE without the WHERE keyword.</param>
    public WhereClause (string pClause)
    {
      this.Clause = pClause;
    }
    /// <summary>
    /// Include predefined parameters
    /// </summary>
    public WhereClause (string pClause, params DbParameterData[] pParameterData)
    {
      this.Clause = pClause;
      foreach (DbParameterData parameter in pParameterData) {
        this.Parameters.Add (parameter);
      }
    }
    /// <summary>
    /// Defines a WHERE clause using the DataSource's WHERE statement - very helpful when using 
    /// LINQ and Rest data sources since they will not natively generate this.
    /// </summary>
    public WhereClause (IDynamicDataSource pDataSource)
    {
      fDataSource = pDataSource;
      this.Clause = pDataSource.Where;
      // record the WhereParameters. At runtime we can get their values.
      foreach (Parameter wp in pDataSource.WhereParameters) {
        // Values are unknown until request time, so they are null here and fNeedsValues stays
        // true. InitializeValues fills them on first use of Parameters, CacheKey, Equals or
        // serialization.
        fParameters.Add (new DbParameterData (wp.Name, wp.DbType, wp.Type, wp.Size, null));
      }
    }
    /// <summary>
    /// Construct a WHERE and the necessary SQL command parameters using an entity object.
    /// </summary>
    /// <param name="pPropertyName">Property name that holds the column value.</param>
    /// <param name="pValue">Key field value.</param>
    /// <param name="pEntityType">Type of entity - will be used to introspect the entity type. It must be registered 
    /// by the EntityDescriptors static class before this class is constructed.</param>
    public WhereClause (string pPropertyName, object pValue,
      Type pEntityType)
      : this ("", pPropertyName, pValue, ConvertToEntityDescriptor(pEntityType))
    {
    }
    /// <summary>
    /// Construct a WHERE and the necessary SQL command parameters using an entity object.
    /// </summary>
    /// <param name="pValue">Key field value.</param>
    /// <param name="pEntityType">Type of entity - will be used to introspect the entity type. It must be registered 
    /// by the EntityDescriptors static class before this class is constructed.</param>
    public WhereClause (string pClause, string pPropertyName, object pValue,
      Type pEntityType)
      : this (pClause, pPropertyName, pValue, ConvertToEntityDescriptor(pEntityType))
    {
    }
    /// <summary>
    /// Construct a WHERE and the necessary SQL command parameters using an entity object, 
    /// and combine the AND with another WhereClause.
    /// </summary>
    /// <param name="pAndWith">WhereClause to AND with. If the Clause and the Parameters of pAndWith are null, 
    /// this acts just like the prior constructor.</param>
    /// <param name="pValue">Key field value.</param>
    /// <param name="pEntityType">Type of entity - will be used to introspect the entity type. It must be registered 
    /// by the EntityDescriptors static class before this class is constructed.</param>
    public WhereClause (WhereClause pAndWith, string pPropertyName, object pValue,
      Type pEntityType)
      : this (pPropertyName, pValue, ConvertToEntityDescriptor (pEntityType))
    {
      // The own condition comes first, giving "(own) AND (pAndWith)". pAndWith must not be null.
      this.And (pAndWith);
    }

    /// <summary>
    /// Construct a WHERE and the necessary SQL command parameters using an entity object, 
    /// and combine the AND with another WhereClause.
    /// </summary>
    /// <param name="pAndWith">WhereClause to AND with. If the Clause and the Parameters of pAndWith are null, 
    /// this acts just like the prior constructor.</param>
    /// <param name="pValue">Key field value.</param>
    /// <param name="pEntityDescriptor">Used to find the ColumnDescriptor that describes the type of column.</param>
    public WhereClause (WhereClause pAndWith, string pPropertyName, object pValue,BaseEntityDescriptor pEntityDescriptor)
      : this(pPropertyName, pValue, pEntityDescriptor)
    {
      this.And(pAndWith);
    }

    /// <param name="pPropertyName">Name of the property to use as the column</param>
    /// <param name="pValue">Value for the clause to search for.</param>
    /// <param name="pEntityDescriptor">Used to find the ColumnDescriptor that describes the type of column.</param>
    public WhereClause (string pPropertyName, object pValue, 
      BaseEntityDescriptor pEntityDescriptor)
      :this("", pPropertyName, pValue, pEntityDescriptor)
    {
    }
    /// <param name="pPropertyName">Name of the property to use as the column</param>
    /// <param name="pValue">Value for the clause to search for.</param>
    /// <param name="pEntityDescriptor">Used to find the ColumnDescriptor that describes the type of column.</param>
    public WhereClause (string pClause, string pPropertyName, object pValue,
      BaseEntityDescriptor pEntityDescriptor)
    {
      // Values are supplied directly, so they are never looked up from a data source.
      fNeedsValues = false;
      // A null builder makes AddColumnEqualsClause add only the parameter. A supplied pClause is
      // kept as is and must reference the parameter token itself.
      StringBuilder whereClause = string.IsNullOrEmpty(pClause) ? new StringBuilder() : null;
      this.AddColumnEqualsClause (pPropertyName, pValue, pEntityDescriptor, whereClause);
      if (whereClause!=null) this.Clause = whereClause.ToString();
      else this.Clause = pClause;
    }
    #region "Multi-Column constructors"

    public WhereClause (Dictionary<string, object> pParameters,
      Type pEntityType)
      : this (null, pParameters, ConvertToEntityDescriptor (pEntityType))
    {
    }
    public WhereClause (string pClause, 
      Dictionary<string, object> pParameters,
      Type pEntityType)
      : this (pClause, pParameters, ConvertToEntityDescriptor (pEntityType))
    {
    }
    /// <summary>
    /// Construct a WHERE and the necessary SQL command parameters using an entity object, 
    /// and combine the AND with another WhereClause.
    /// </summary>
    /// <param name="pAndWith">WhereClause to AND with. If the Clause and the Parameters of pAndWith are null, 
    /// this acts just like the prior constructor.</param>
    /// <param name="pParameters">Dictionary keys identify the properties and their values.</param>
    /// <param name="pEntityType">Type of entity - will be used to introspect the entity type. It must be registered 
    /// by the EntityDescriptors static class before this class is constructed.</param>
    public WhereClause (WhereClause pAndWith, 
      Dictionary<string, object> pParameters,
      Type pEntityType)
      : this ("", pParameters, ConvertToEntityDescriptor (pEntityType))
    {
      // As above, the result is "(own) AND (pAndWith)".
      this.And (pAndWith);
    }
    /// <summary>
    /// Construct a WHERE clause to bind a column to a parameter from attribute AssociationAttribute.
    /// </summary>
    /// <param name="pColumnDescriptor">column to associate the parameter with</param>
    /// <param name="pValue">The value of the parameter</param>
    /// <param name="pParameterNameToken">The associate.OtherKey value from the AssociationAttribute attribute on the child class. pColumnDescriptor is expected to belong to this class.</param>
    public WhereClause(ColumnDescriptor pColumnDescriptor, object pValue, 
      string pParameterNameToken)
    {
      fNeedsValues = false;
      StringBuilder whereClause = new StringBuilder();
      this.AddColumnEqualsClause(pColumnDescriptor, pValue, pParameterNameToken, whereClause);
      this.Clause = whereClause.ToString();
    }


    /// <summary>
    /// Construct a WHERE and generate the necessary parameters of the link between two entity classes.
    /// </summary>
    /// <param name="pColumnDescriptors">This defines the relationship. The names of the columns in the parent and the child are used as the parameter name.
    /// The prefix "parent_" is inserted into the front of the parent columns, and the prefix "child_" is inserted into the front of the child columns.
    /// Generally, the prefix "parent_" means that this column has the same value as a child record. The prefix "child_" means that this column
    /// matches a parent record.</param>
    /// <param name="pValues">Values from to use from the parent and child to complete the WHERE.</param>
    public WhereClause(ColumnDescriptors pColumnDescriptors, object[] pValues)
    {
      // Descriptors and values are paired by index.
      if (pColumnDescriptors.Count!=pValues.Length)
        throw new ArgumentException("The number of ColumnDescriptors must match the number of values.");
      fNeedsValues = false;
      StringBuilder whereClause = new StringBuilder();
      for (int i = 0; i < pColumnDescriptors.Count; i++) {
        if (i > 0)
          whereClause.Append(" AND ");
        this.AddColumnEqualsClause(pColumnDescriptors[i], pValues[i], null, whereClause);
      }
      this.Clause = whereClause.ToString();
    }

    public WhereClause (Dictionary<string, object> pParameters,
      BaseEntityDescriptor pEntityDescriptor)
      : this (null, pParameters, pEntityDescriptor)
    {
    }
    public WhereClause (string pClause,
      Dictionary<string, object> pParameters,
      BaseEntityDescriptor pEntityDescriptor)
    {
      fNeedsValues = false;
      StringBuilder whereClause = string.IsNullOrEmpty(pClause) ? new StringBuilder() : null;
      // "first" becomes true once an item has been written, so " AND " goes between items and
      // never before the first: {A=1, B=2} gives "({A}=@A) AND ({B}=@B)". Dictionary enumeration
      // order sets the order of text and parameters, and Equals and CacheKey depend on that order.
      // An empty dictionary leaves Clause empty, so IsSetup is false.
      bool first = false;
      foreach (string propName in pParameters.Keys) {
        object val = pParameters[propName];
        if (whereClause != null) {
          if (first)
            whereClause.Append (" AND ");
        }
        this.AddColumnEqualsClause (propName, val, pEntityDescriptor, whereClause);
        first = true;
      }
      if (whereClause != null) this.Clause = whereClause.ToString ();
      else this.Clause = pClause;
    }
    #endregion

    /// <summary>
    /// Uses the serialized data to construct the object.
    /// </summary>
    [SecurityPermission (SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    internal WhereClause (SerializationInfo pInfo, StreamingContext pContext)
    {
      // The keys WC_Clause, WC_Count and P0 to Pn-1 must match those written by GetObjectData.
      this.Clause = pInfo.GetString ("WC_Clause");
      int parameterCount = pInfo.GetInt32 ("WC_Count");
      for (int i = 0; i < parameterCount; i++) {
        DbParameterData parameter = (DbParameterData)pInfo.GetValue("P" +i.ToString(), typeof(DbParameterData));
        fParameters.Add (parameter);
      }
      // Values were resolved before serializing and the data source is not carried over, so they
      // are never looked up again.
      fNeedsValues = false;
    }
    #endregion

    private static BaseEntityDescriptor ConvertToEntityDescriptor (Type pEntityType)
    {
      BaseEntityDescriptor entityDescriptor = EntityDescriptors.GetCachedEntityDescriptor (pEntityType);
      // The type must be registered with EntityDescriptors beforehand.
      if (entityDescriptor == null)
        throw new ArgumentException ("The class " + pEntityType + " is not registered as an EntityDescriptor.");
      return entityDescriptor;
    }
    #region "Properties"

    private IDynamicDataSource fDataSource;

    /// <summary>
    /// String WHERE without the WHERE keyword.
    /// </summary>
    public string Clause { get; set; }
    private List<DbParameterData> fParameters = new List<DbParameterData>();
    private bool fNeedsValues = true;
    /// <summary>
    /// Defines the parameters and their their values to use in the WHERE.
    /// </summary>
    public List<DbParameterData> Parameters {
      get{
        this.InitializeValues();
        return fParameters;
      }
    }

    /// <summary>
    /// Used to check if it is ready to be used. If False, API users can define properties to complete this.
    /// </summary>
    public bool IsSetup {
      get {
        // Only the clause text is checked; parameters are not.
        return (! string.IsNullOrEmpty (this.Clause));
      }
    }
    #endregion

    #region "Methods"

    /// <summary>
    /// Create the data necessary to initialize the parameters of a select, update or delete command object.
    /// </summary>
    public void AddDBParameters(DbConnectionType pDbConnectionType,DbCommand pDbCommand)
    {
      this.InitializeValues();
      // Each call creates new provider parameters and adds them to the command.
      foreach (DbParameterData d in fParameters) {
        pDbCommand.Parameters.Add(d.CreateDbParameter(pDbConnectionType));
      }
    }
    /// <summary>
    /// Populates the Value properties in the "Parameters" collection with the values that the Parameter data source had returned.
    /// </summary>
    protected void InitializeValues ()
    {
      // Runs at most once. After that, values are not refreshed even if the data source's
      // parameter values change. Needs HttpContext.Current and a data source that is a Control.
      if (fNeedsValues && fDataSource != null && fParameters != null) {
        IOrderedDictionary parameterData = fDataSource.WhereParameters.GetValues (HttpContext.Current, (Control)fDataSource);
        foreach (DbParameterData parameter in fParameters) {
          parameter.Value = parameterData[parameter.Name];
          // The Name setter always adds "@", but data source parameter names may lack it, so a
          // null lookup is retried without the leading "@". A value that is still null after both
          // lookups stays null.
          if (parameter.Value == null && parameter.Name.StartsWith ("@"))
            parameter.Value = parameterData[parameter.Name.Remove(0,1)];
        }
        fNeedsValues = false;
      }
    }

    /// <summary>
    /// Caching is based upon the clause and the values of things (it ignores IDynamicDataSource.)
    /// </summary>
    public virtual void CacheKey (StringBuilder pKey)
    {
      // e.g. clause "({Id}=@Id)" with @Id=5 gives "({Id}=@Id)|@Id=5|". A null value adds nothing
      // after "=". DbType and Size are not part of the key.
      pKey.Append (this.Clause);
      pKey.Append ("|");
      this.InitializeValues ();

      for (int i = 0; i < fParameters.Count; i++) {
        pKey.Append (fParameters[i].Name);
        pKey.Append ("=");
        pKey.Append (fParameters[i].Value);
        pKey.Append ("|");
      }
    }
    /// <summary>
    /// Decide if two WhereClause objects are equal.
    /// </summary>
    public override bool Equals(object pCompareTo)
    {
       // Anything that is not a WhereClause falls back to reference equality.
       WhereClause where = pCompareTo as WhereClause;
       if (where == null)
         return base.Equals(pCompareTo);
       if (! string.Equals(this.Clause, where.Clause))
         return false;
       // Reading where.Parameters also resolves the other side's values. Parameters are compared
       // by position, so the same conditions in a different order are not equal. DbType and Size
       // are not compared.
       if (fParameters.Count != where.Parameters.Count)
         return false;
       this.InitializeValues();
       for (int i = 0; i < fParameters.Count; i++) {
         DbParameterData param = fParameters[i];
         DbParameterData param2 = where.Parameters[i];
         if (! string.Equals(param.Name, param2.Name) || ! object.Equals(param.Value, param2.Value))
           return false;
       }
       return true;
    }
    public override int GetHashCode()
    {
      // Built from the same clause, names and values that Equals compares. Merging or defining
      // parameters changes the hash, so an instance must not be changed while it serves as a
      // dictionary key.
      StringBuilder key = new StringBuilder();
      this.CacheKey (key);
      return key.ToString().GetHashCode();
    }
    /// <summary>
    /// Serialization.
    /// </summary>
    [SecurityPermission (SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    public void GetObjectData (SerializationInfo pInfo, StreamingContext pContext)
    {
      // Resolves data source values first so that the actual values are stored, not nulls.
      this.InitializeValues();
      pInfo.AddValue ("WC_Clause", this.Clause);
      pInfo.AddValue ("WC_Count", this.Parameters.Count);
      for (int i = 0; i < this.Parameters.Count; i++) {
        DbParameterData parameter = fParameters[i];
        pInfo.AddValue ("P" +i.ToString(), parameter, typeof(DbParameterData));
      }
    }
    #region "API for adding the first WHERE clause and parameters"
    /// <param name="pPropertyName">Name of the property to use as the column</param>
    /// <param name="pValue">Value for the clause to search for.</param>
    /// <param name="pEntityDescriptor">Used to find the ColumnDescriptor that describes the type of column.</param>
    /// <param name="vClauseBuilder">If not null, define an equals clause and append it.</param>
    public void AddColumnEqualsClause(string pPropertyName, object pValue,
      BaseEntityDescriptor pEntityDescriptor, StringBuilder vClauseBuilder)
    {
      ColumnDescriptor? columnDescriptor = pEntityDescriptor.FindByPropertyName(pPropertyName);
      if (!columnDescriptor.HasValue)
        throw new ArgumentException("Cannot find a property named [" + pPropertyName + "] on the class [" + pEntityDescriptor.EntityType.FullName + "]. It was passed to the constructor of the WhereClause class.");

      ColumnDescriptor desc = columnDescriptor.Value;
      DbType dbType = desc.GetActualDbType();
      string pname = pPropertyName.StartsWith("@") ? pPropertyName : "@" + pPropertyName;

      // CreateDbParameter only consults TypeCode.String when the column's DbType is DbType.Object.
      fParameters.Add(new DbParameterData(pname, dbType, TypeCode.String, desc.MaxLength, pValue));

      if (vClauseBuilder != null)
      {
        // e.g. property "Id" with value 5 appends "({Id}=@Id)" and adds parameter "@Id" = 5.
        vClauseBuilder.Append("({");
        vClauseBuilder.Append(pPropertyName);
        vClauseBuilder.Append("}=");
        vClauseBuilder.Append(pname);
        vClauseBuilder.Append(")");
      }
    }
    /// <param name="pColumnDescriptor">column to associate the parameter with</param>
    /// <param name="pValue">The value of the parameter</param>
    /// <param name="pParameterNameToken">If null, this uses the ColumnDescriptor to create the parameter name.</param>
    public void AddColumnEqualsClause(ColumnDescriptor pColumnDescriptor, object pValue, string pParameterNameToken, StringBuilder pClauseBuilder)
    {
      string propName = pColumnDescriptor.PropertyInfo.Name;
      // e.g. property "ParentId" with token "Id" appends "({ParentId}=@Id)" and adds "@Id".
      if (string.IsNullOrEmpty(pParameterNameToken))
        pParameterNameToken = propName;
      if (! pParameterNameToken.StartsWith("@"))
          pParameterNameToken = "@" + pParameterNameToken;

      fParameters.Add(
        new DbParameterData(pParameterNameToken, pColumnDescriptor.GetActualDbType(), 
          TypeCode.String, pColumnDescriptor.MaxLength, pValue));
      pClauseBuilder.Append("({");
      pClauseBuilder.Append(propName);
      pClauseBuilder.Append("}=");
      pClauseBuilder.Append(pParameterNameToken);
      pClauseBuilder.Append(")");
    }
    #endregion
    #region "API for merging WhereClause objects"
    public void And(WhereClause pWhereClause)
    {
      this.Merge(pWhereClause, "AND", false, false);
    }
    public void Or(WhereClause pWhereClause)
    {
      this.Merge(pWhereClause, "OR", false, false);
    }
    public void AndNot(WhereClause pWhereClause)
    {
      this.Merge(pWhereClause, "AND", false, true);
    }
    public void OrNot(WhereClause pWhereClause)
    {
      this.Merge(pWhereClause, "OR", false, true);
    }
    public void NotAnd(WhereClause pWhereClause)
    {
      this.Merge(pWhereClause, "AND", true, false);
    }
    public void NotOr(WhereClause pWhereClause)
    {
      this.Merge(pWhereClause, "OR", true, false);
    }

    public void Merge(WhereClause pWhereClause, string pOperator, bool pNotThis, bool pNotOther)
    {
      // pWhereClause must not be null. When this clause is empty, pNotThis has no effect, and this
      // clause takes the other's text and parameters.
      if (String.IsNullOrEmpty(Clause))
      {
        Clause = pWhereClause.Clause;
        if (pNotOther)
          Clause = " NOT (" + Clause + ")";
        pWhereClause.InitializeValues();
        // Reading Parameters runs InitializeValues before the clear. fNeedsValues is therefore
        // false by the time the other clause's parameters are copied in, so later reads will not
        // overwrite their values. The copied entries are the same DbParameterData objects, shared
        // with pWhereClause.
        this.Parameters.Clear();
        foreach (DbParameterData param in pWhereClause.Parameters)
          Parameters.Add(param);
      }
      else if (!String.IsNullOrEmpty(pWhereClause.Clause))
      {
        // e.g. Clause "A", other "B", operator AND and pNotOther true give "(A) AND NOT  (B)".
        StringBuilder newClause = new StringBuilder();
        if (pNotThis)
          newClause.Append(" NOT ");
        newClause.Append("(");
        newClause.Append(Clause);
        newClause.Append(") ");
        newClause.Append(pOperator);
        if (pNotOther)
          newClause.Append(" NOT ");
        newClause.Append(" (");
        newClause.Append(pWhereClause.Clause);
        newClause.Append(")");
        Clause = newClause.ToString();
        // This clause's values must be pulled from its own data source while the list still holds
        // only its own parameters. Running this after the copy below would overwrite the copied
        // values with lookups from this data source.
        this.InitializeValues();
        pWhereClause.InitializeValues();
        foreach (DbParameterData param in pWhereClause.Parameters) {
          Parameters.Add (param);
        }
      }
      else if (pNotThis)
        Clause = " NOT (" + Clause + ")";
    }
    #endregion
    #region  "API for defining parameters after constructing"

    public void DefineParameterToken(string pPropertyName, string pParameterTokenName, object pValue, BaseEntityDescriptor pEntityDescriptor)
    {
      ColumnDescriptor? columnDescriptor = pEntityDescriptor.FindByPropertyName(pPropertyName);
      if (columnDescriptor.HasValue)
        DefineParameterToken(pParameterTokenName, pValue, columnDescriptor.Value);
      else
        throw new ArgumentException("Cannot find a property named [" + pPropertyName + "] on the class [" + pEntityDescriptor.EntityType.FullName + "]. It was passed to the constructor of the WhereClause class.");
    }
    public void DefineParameterToken(string pParameterTokenName, object pValue, ColumnDescriptor pColumnDescriptor)
    {
      // Adds only the parameter and leaves Clause unchanged, so Clause must already contain the
      // token. The Name setter adds "@" if it is missing.
      fParameters.Add(new DbParameterData(pParameterTokenName, pColumnDescriptor, pValue));
    }
    public void DefineParameterToken(DbParameterData pDbParameterData)
    {
      fParameters.Add(pDbParameterData);
    }

    #endregion



    #endregion

  }
}
