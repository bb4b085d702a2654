using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Objects;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Web.DynamicData;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Collections;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.EntityCache;
using GarlaNia.DataSources.Descriptors;
using System.Linq.Dynamic.Core;

namespace GarlaNia.DataSources.EntityDAO {
  /// <summary>
  /// Combines the Where Clause and Sort Expression into one container.
  /// When the data source performs an Insert, Update or Delete, it provides
  /// the original request as a single container to the EntityDAO.
  /// When the data source gets to a Select, it creates this Object.
  /// 
  /// Allows you to offer various overloads to the Select method.
  /// </summary>
  [Serializable]
  public class SelectArgs : ISerializable {
    /// <summary>
    /// Create a container to hold the information for the DataSource.
    /// </summary>
    public SelectArgs() { }
    /// <summary>
    /// Create a container preset with a Sort Expression.
    /// </summary>
    /// <param name="pSortExpression">A string of the Sort Expression.</param>
    public SelectArgs(string pSortExpression) {
      this.fSortExpression = pSortExpression;
    }
    /// <summary>
    /// Create a container preset with a Where Clause.
    /// Very useful for SelectArgsAttribute.BeforeIsValid to revise it.
    /// </summary>
    /// <param name="pWhereClause">A GarlaNia.DataSources.WhereClause object with all the WHERE syntax. It may not be null.</param>
    public SelectArgs(WhereClause pWhereClause) {
      this.fWhereClause = pWhereClause;
    }
    /// <summary>
    /// Create a container preset with a Where Clause and Sort Expression.
    /// Very useful for SelectArgsAttribute.BeforeIsValid to revise it.
    /// </summary>
    /// <param name="pWhereClause">A GarlaNia.DataSources.WhereClause object with all the WHERE syntax. It may not be null.</param>
    /// <param name="pSortExpression">A string of the Sort Expression.</param>
    public SelectArgs(WhereClause pWhereClause, string pSortExpression) {
      this.fWhereClause = pWhereClause;
      this.fSortExpression = pSortExpression;
    }

    /// <summary>
    /// Called by the Data Source to copy the necessary data from it.
    /// </summary>
    /// <param name="pDataSource">The data source</param>
    public SelectArgs(EntityDAODataSource pDataSource, DataSourceSelectArguments pArguments) {
      // Filter expressions take precedence. A Where clause is built only when the data source has
      // no filter expressions, so the two are never both filled by this constructor.
      if (pDataSource.HasFilterExpressions) {
        FilterExpressions = new FilterExpressionContainer(pDataSource);
      } else if (pDataSource.UsesWhereProperty()) {
        WhereClause = new WhereClause(pDataSource);
      }
      // An empty sort from the caller leaves the field null, so HasSortExpression stays false and
      // GetSortExpression can fall back to its default.
      if (!String.IsNullOrEmpty(pArguments.SortExpression)) {
        SortExpression = pArguments.SortExpression;
      }
      // Paging values are copied as given. HasPaging treats a MaximumRows of 0, the caller's
      // "all rows", as no paging.
      StartRowIndex = pArguments.StartRowIndex;
      MaximumRows = pArguments.MaximumRows;
      RetrieveTotalRowCount = pArguments.RetrieveTotalRowCount;
    }

    #region Many Columns
    /// <summary>
    /// Used when your application wants the Select method to retrieve only the specified columns, 
    /// suppressing the others.  You are using the Select method to limit throughput.  This is a 
    /// container for ColumnToReturn objects.
    /// 
    /// This is an advanced feature. Your Select method has to convert the Entity class into its own
    /// class and then have DynamicData.
    /// 
    /// Because the Where Clause and Sort Expression require these columns, those columns always returned.
    /// 
    /// If this is set up, EnableEntityCache will cache the full entity and not this subset. 
    /// A subset that includes only your validation-relevant data would likely work well.
    /// 
    /// Primary Keys are always included.
    /// 
    /// Each instance is for the base Entity Object and is not shared with child objects accessed in it.
    /// </summary>
    public class ColumnsToReturnList : List<ColumnToReturn> {
      /// <summary>Create a new Collection for the EntityDataSource.</summary>
      public ColumnsToReturnList() {
      }
    }
    /// <summary>
    /// One column to project, with an optional alias. An empty AliasName means no alias.
    /// </summary>
    public class ColumnToReturn {
      public ColumnToReturn(ColumnDescriptor pColumnDescriptor, string pAliasName) {
        this.ColumnDescriptor = pColumnDescriptor;
        this.AliasName = pAliasName;
      }
      public ColumnDescriptor ColumnDescriptor { get; private set; }
      public string AliasName { get; private set; }
    }
    /// <summary>
    /// Alloc a new collection object containing the list of columns to return.
    /// </summary>
    public ColumnsToReturnList ColumnsToReturn {
      get {
        // Created on first read. HasColumnsToReturn reads the field directly, so checking for
        // columns never allocates the list.
        if (fColumnsToReturn == null) {
          fColumnsToReturn = new ColumnsToReturnList();
        }
        return fColumnsToReturn;
      }
    }
    private ColumnsToReturnList fColumnsToReturn;

    public bool HasColumnsToReturn {
      get {
        // False both when the list was never created and when it was created but left empty.
        return fColumnsToReturn != null && fColumnsToReturn.Count > 0;
      }
    }

    /// <summary>
    /// Registers the property name on the Entity class.
    /// Do not use the AliasName.  You should prefer the other overload if
    /// can reference the EntityDescriptor.
    /// It will validate the property name first.
    /// </summary>
    /// <param name="pPropertyName">The property name on the Entity class</param>
    /// <param name="pEntityDescriptor">The entity descriptor for the DataSource</param>
    /// <exception cref="ArgumentException" />
    public void AddColumn(string pPropertyName, BaseEntityDescriptor pEntityDescriptor) {
      // Passes string.Empty as the alias, which means no alias.
      this.AddColumn(pPropertyName, pEntityDescriptor, string.Empty);
    }

    /// <summary>
    /// Registers the property name on the Entity class and the AliasName to return.
    /// Use the other overload if you are referencing EntityDescriptor.  This
    /// offers the AliasName option.
    /// It will validate the property name first.
    /// </summary>
    /// <param name="pPropertyName">The property name on the Entity class</param>
    /// <param name="pEntityDescriptor">The entity descriptor for the DataSource</param>
    /// <param name="pAliasName">The name to use to alias the column. If empty, no alias</param>
    /// <exception cref="ArgumentException" />
    public void AddColumn(string pPropertyName, BaseEntityDescriptor pEntityDescriptor, string pAliasName) {
      // The lookup returns a nullable value. No HasValue means the name is not a property of the
      // entity, and nothing is added before the exception.
      var _columnDescriptor = pEntityDescriptor.FindByPropertyName(pPropertyName);
      if (_columnDescriptor.HasValue) {
        this.ColumnsToReturn.Add(new ColumnToReturn(_columnDescriptor.Value, pAliasName));
      } else {
        throw new ArgumentException("The property named [" + pPropertyName + "] is not a member of the Entity class " + pEntityDescriptor.EntityType.FullName + ".");
      }
    }

    #endregion

    #region Where Clause
    /// <summary>
    /// Reference the WhereClause object. May be null.
    /// </summary>
    public WhereClause WhereClause {
      get { return fWhereClause; }
      set { fWhereClause = value; }
    }
    private WhereClause fWhereClause;
    /// <summary>
    /// True if a Where Clause has been set up. Your SelectArgsAttribute.BeforeIsValid method can override
    /// this if the application wants the Where Clause to be ignored.
    /// </summary>
    public bool HasWhereClause {
      // A WhereClause object that exists but is not set up counts as no Where clause everywhere in
      // this class, including validation, Equals and serialization.
      get { return fWhereClause != null && fWhereClause.IsSetup; }
    }
    #endregion

    #region FilterExpressionContainer
    /// <summary>
    /// Reference the FilterExpressions object. May be null.
    /// </summary>
    public FilterExpressionContainer FilterExpressions {
      get { return fFilterExpressions; }
      set { fFilterExpressions = value; }
    }
    private FilterExpressionContainer fFilterExpressions;
    /// <summary>
    /// True if Filter Expressions have been set up.
    /// </summary>
    public bool HasFilterExpressions {
      // Follows the container's own flag, so an empty container counts as none.
      get { return fFilterExpressions != null && fFilterExpressions.HasFilterExpressions; }
    }
    #endregion

    #region Sort Expressions
    /// <summary>
    /// Reference the Sort Expression as a full string. May be null or empty.
    /// </summary>
    public string SortExpression {
      get {
        // Null is reported as empty, so readers never see null. HasSortExpression reads the field,
        // not this property.
        if (fSortExpression == null) {
          return string.Empty;
        } else {
          return fSortExpression;
        }
      }
      set { fSortExpression = value; }
    }
    private string fSortExpression;
    /// <summary>
    /// True if the Sort Expression has been explicitly set.. Your SelectArgsAttribute.BeforeIsValid method can override
    /// this if the application wants the Sort Expression to be ignored.
    /// 
    /// If you want to work with the SortExpression, just test against SortExpression instead.
    /// </summary>
    public bool HasSortExpression {
      // Reads the raw field, so a null field and an empty string both give false.
      get { return !string.IsNullOrEmpty(fSortExpression); }
    }

    /// <summary>
    /// Determines the sort expression with some custom logic.
    /// If the user hasn't specified a Sort Expression, then pDefaultExpression or empty string is used.
    /// If EnableDefaultSortExpression is false, then empty string is always used.
    /// </summary>
    /// <param name="pDefaultExpression">The default expression for sorting. Empty string and null is accepted.</param>
    /// <returns>The sort expression, borrowed or empty string.</returns>
    public string GetSortExpression(string pDefaultExpression) {
      // Three outcomes. With a sort "Name DESC" set, that is returned. With none set and defaults
      // enabled, pDefaultExpression is returned unchanged, possibly null. With defaults disabled,
      // empty.
      if (!HasSortExpression) {
        if (!EnableDefaultSortExpression) {
          return string.Empty;
        } else {
          return pDefaultExpression;
        }
      } else {
        return SortExpression;
      }
    }

    /// <summary>
    /// Controls the default for SortExpression. If false, then
    /// the GetSortExpression method always returns a string.Empty value.
    /// Otherwise, what the user has specified will be returned, or
    /// a value they provide.
    /// </summary>
    public bool EnableDefaultSortExpression { get { return fEnableDefaultSortExpression; } set { fEnableDefaultSortExpression = value; } }
    /// <summary>
    /// Defaults to true, so a default expression is used unless a caller turns this off.
    /// </summary>
    private bool fEnableDefaultSortExpression = true;
    #endregion

    #region Paging Related Methods
    /// <summary>
    /// How many rows to include in the results.
    /// A setting of -1 indicates all is allowed.
    /// </summary>
    public int MaximumRows { get { return fMaximumRows; } set { fMaximumRows = value; } }
    /// <summary>
    /// -1 means no limit. ValidateSelectArgs resets to -1 when the select method does not support
    /// paging.
    /// </summary>
    private int fMaximumRows = -1;

    /// <summary>
    /// The row to start at.
    /// The first row is 0. A value of -1 indicates all is allowed.
    /// </summary>
    public int StartRowIndex { get { return fStartRowIndex; } set { fStartRowIndex = value; } }
    /// <summary>
    /// -1 means no starting row. It is part of the cache key and of Equals, so -1 and 0 produce
    /// different keys.
    /// </summary>
    private int fStartRowIndex = -1;

    /// <summary>
    /// Indicates that paging is enabled using Maximum Rows and Start Row Index. This is
    /// derived from the DataSourceSelectArguments class.
    /// </summary>
    public bool HasPaging {
      get {
        // Only MaximumRows decides paging. StartRowIndex is not consulted.
        return MaximumRows > 0;
      }
    }
    /// <summary>
    /// If you have retrieved the total row count for the given Where Clause,
    /// you can store it here for the caller.  The data source calls this after the Select has been done.
    /// If you don't set a TotalRowCount, then it runs "SELECT COUNT(*)". 
    /// 
    /// If RetrieveTotalRowCount is false, then we can't ask the database for it and the count is -1.
    /// </summary>
    public int TotalRowCount { get { return fTotalRowCount; } set { fTotalRowCount = value; } }
    /// <summary>
    /// -1 means not yet supplied by the select method.
    /// </summary>
    private int fTotalRowCount = -1;

    /// <summary>
    /// Is the DataSource supposed to determine the total count of rows?
    /// </summary>
    public bool RetrieveTotalRowCount { get { return fRetrieveTotalRowCount; } set { fRetrieveTotalRowCount = value; } }
    /// <summary>
    /// False unless copied from DataSourceSelectArguments or set by the caller.
    /// </summary>
    private bool fRetrieveTotalRowCount = false;
    #endregion

    #region Entity Cache
    /// <summary>
    /// You can disable the cache this way.  Set a value in each SelectArgs object.
    /// This is necessary because this object lives in my FilterExpressionContainer, so 
    /// I can ensure that I disable only those caches that I filter on.
    /// </summary>
    public bool EnableEntityCache { get { return fEnableEntityCache; } set { fEnableEntityCache = value; } }
    /// <summary>
    /// Defaults to true, so caching is on unless a SelectArgs turns it off.
    /// </summary>
    private bool fEnableEntityCache = true;
    /// <summary>
    /// You can provide a cache object to re-use a cached query between two data sources.
    /// To obtain it, your application must review the Entity object that is returned and
    /// get the cache object from it.  Re-using the cached object saves another cached copy
    /// and cached entities may have child objects already retrieved.
    /// </summary>
    public object EntityCache {
      get { return fEntityCache; }
      set { fEntityCache = value; }
    }
    /// <summary>
    /// The name of the cache being used with the SelectArgs. This is the ID
    /// attribute of the EntityDataSource.
    /// </summary>
    public string EntityCacheName {
      get { return fEntityCacheName; }
      set { fEntityCacheName = value; }
    }
    /// <summary>
    /// You can allocate a EntityCacheItemPolicy object here.  Settings it here
    /// overrides properties such as CacheLifetime from the EntityCache.
    /// </summary>
    public EntityCacheItemPolicy EntityCacheItemPolicy {
      get { return fEntityCacheItemPolicy; }
      set { fEntityCacheItemPolicy = value; }
    }

    private object fEntityCache;
    private string fEntityCacheName;
    private EntityCacheItemPolicy fEntityCacheItemPolicy;
    #endregion

    /// <summary>
    /// Allows the consumer of the entity to specify parameters that were in the query.
    /// This makes it easier to have a cache key based on other request parameters like
    /// the unique session key or locale.
    /// </summary>
    public ArrayList AdditionalParametersForUniqueness {
      get {
        if (fAdditionalParametersForUniqueness == null) {
          // Created on first read. CacheKey and serialization test the field, so an unused list is
          // never allocated by them.
          fAdditionalParametersForUniqueness = new ArrayList();
        }
        return fAdditionalParametersForUniqueness;
      }
    }
    private ArrayList fAdditionalParametersForUniqueness;

    /// <summary>
    /// Decides if an entity is included in the Select method's return value.
    /// </summary>
    /// <param name="pEntity">The entity to evaluate.</param>
    /// <returns>True to include the entity.</returns>
    public delegate bool IncludeInQuery(object pEntity);

    /// <summary>
    /// You can load up this property with a function to allow you to control if an
    /// entity is included in the Select method's return value.  This allows you
    /// to perform business logic to control if data should be accessible.
    /// </summary>
    public IncludeInQuery IncludeInQueryFunction { get { return fIncludeInQueryFunction; } set { fIncludeInQueryFunction = value; } }
    /// <summary>
    /// Null means no per-entity filter is applied.
    /// </summary>
    private IncludeInQuery fIncludeInQueryFunction;

    #region Alias Mapping
    /// <summary>
    /// Supports the EntityDataSource.OrderByExtenders collection. After the Select method
    /// has been invoked, match the Entity objects against MapAliasToColumnName.ColumnName to
    /// make sense of the results.  The TEntity must support a match property.
    /// </summary>
    public MapAliasToColumnName MapAliasToColumnName {
      get {
        if (fMapAliasToColumnName == null) {
          // Created on first read. HasMapAliasToColumnName tests the field so that checking does
          // not allocate.
          fMapAliasToColumnName = new MapAliasToColumnName();
        }
        return fMapAliasToColumnName;
      }
    }
    private MapAliasToColumnName fMapAliasToColumnName;

    /// <summary>
    /// True if the EntityDataSource.OrderByExtenders has some AliasToExpressionMap.
    /// </summary>
    public bool HasMapAliasToColumnName {
      // False when the map was never created or holds no entries.
      get { return fMapAliasToColumnName != null && fMapAliasToColumnName.Count > 0; }
    }
    #endregion

    #region Expansion Value
    /// <summary>
    /// Reserved for settings in EntityDAO classes as part of the Expansion mechanism.
    /// For example: it might be used to store a context so that the EntityDAO performs
    /// generic code in a specific way, like controlling the ConflictDetection.
    /// 
    /// The EntityDataSource doesn't store this anywhere, so it
    /// is lost from one operation to the next.  EntityDAOData might use it to store intermediate calculation.
    /// </summary>
    public object Expansion {
      get { return fExpansion; }
      set { fExpansion = value; }
    }
    /// <summary>
    /// Not serialized and not part of Equals or the cache key.
    /// </summary>
    private object fExpansion;
    #endregion

    #region Validation
    /// <summary>
    /// Called by EntityDAODataSource.PerformSelect
    /// 
    /// Uses the SelectArgs attribute to verify all the settings are supported by the
    /// select method of the EntityDAO class.
    /// </summary>
    /// <exception cref="ArgumentException" />
    public virtual void ValidateSelectArgs(EntityDAODataSource pDataSource) {
      // no select method? validation doesn't exist.
      if (pDataSource.SelectArgsMethodInfo == null)
        return;
      // Attributes are looked up with inheritance. Only the first SelectArgsAttribute is used.
      // With none, every setting passes unchanged.
      object[] _Attrs = Attribute.GetCustomAttributes(pDataSource.SelectArgsMethodInfo, typeof(SelectArgsAttribute), true);
      if (_Attrs.Length > 0) {
        SelectArgsAttribute _SelectArgsAttr = (SelectArgsAttribute)_Attrs[0];
        // An unsupported Where clause or filter is an error, because dropping it would return
        // unfiltered rows.
        if (!_SelectArgsAttr.WhereClause && this.HasWhereClause) {
          throw new ArgumentException("The Select method [" + pDataSource.SelectMethod + "] in the EntityDAO class [" + pDataSource.EntityDAOType.FullName + "] does not support the Where clause defined in your DataSource.");
        }
        if (!_SelectArgsAttr.FilterExpressions && this.HasFilterExpressions) {
          throw new ArgumentException("The Select method [" + pDataSource.SelectMethod + "] in the EntityDAO class [" + pDataSource.EntityDAOType.FullName + "] does not support the FilterExpressions defined in your DataSource.");
        }
        // Unsupported sorting and paging are not errors. They are cleared here, which also changes
        // the cache key and Equals from this point on.
        if (!_SelectArgsAttr.SortExpression) {
          this.SortExpression = string.Empty;
        }
        // Both values go back to -1, so HasPaging becomes false and the key records unpaged.
        if (!_SelectArgsAttr.Paging) {
          // electing to not support paging
          this.MaximumRows = -1;
          this.StartRowIndex = -1;
        }
      }
    }
    #endregion

    #region apply WhereClause and SortExpression
    /// <summary>
    /// Adds the Filter Expressions and Where Clause and Sort Expression to an IQueryable.
    /// This adds:
    /// 1. The Filter Expressions as one or more nested Queryables.
    /// 2. The Where Clause as a Where extender.
    /// 3. The Sort Expression as an OrderBy extender.
    /// </summary>
    /// <param name="pQueryGenerator">The native entity object, such as entities.Set&lt;TEntity&gt;()</param>
    /// <returns>The queryable that has all three queries added in.</returns>
    public IQueryable GetQueryable(IQueryable pQueryGenerator) {
      // #1
      if (HasFilterExpressions) {
        // Filters are applied first, then the Where clause, then the sort. OrderBy must come last
        // so the sort applies to the filtered set.
        pQueryGenerator = this.FilterExpressions.GetQueryable(pQueryGenerator);
      }
      // #2
      pQueryGenerator = ApplyWhereClause(pQueryGenerator);
      // #3
      pQueryGenerator = ApplySortExpression(pQueryGenerator);

      return pQueryGenerator;
    }
    /// <summary>
    /// Adds the WhereClause to an IQueryable.  This allows you to prepare an IQueryable expression for
    /// use in other methods, like Queryable.Count and EntityCache. 
    /// </summary>
    /// <param name="pQuery">The IQueryable from getting the Enitity Object or some earlier creation of the WhereClause.</param>
    /// <returns>The Where Clause created by Dynamic Linq based on this SelectArgs WhereClause and parameter values.</returns>
    public IQueryable ApplyWhereClause(IQueryable pQuery) {
      if (HasWhereClause) {
        // Remap each DbParameter name to something Dynamic Linq knows. It uses "@0, @1, @2..."
        // Property tokens such as "{Name}" (ADOEntityDAO makes them columns) are the property itself here.
        String _Where = System.Text.RegularExpressions.Regex.Replace(this.WhereClause.Clause, @"\{(\w+)\}", "$1");
        object[] _Params = new object[this.WhereClause.Parameters.Count];
        for (int _i = 0; _i < this.WhereClause.Parameters.Count; _i++) {
          WhereClause.DbParameterData _P = this.WhereClause.Parameters[_i];
          // A parameter with a null value is not renamed. Its slot stays null and it is not
          // registered for the cache key.
          if (_P.Value != null) {
            // String.Replace swaps every occurrence of the name text in the clause.
            _Where = _Where.Replace(_P.Name, "@" + _i.ToString());
            _Params[_i] = _P.Value;
            // Being in the AdditionalParametersForUniqueness,
            // the cache key can be derived from this Value and be unique.
            this.RegisterForCacheKey(_P.Value, false);
          }
        }
        return pQuery.Where(_Where, _Params);
      } else {
        return pQuery;
      }
    }
    /// <summary>
    /// Adds the SortExpression to an IQueryable. This allows you to prepare an IQueryable expression for
    /// use in other methods, like Queryable.Count and EntityCache. 
    /// </summary>
    /// <param name="pQuery">The IQueryable from getting the Enitity Object or some earlier creation of the WhereClause.</param>
    /// <returns>The Sorted IQuerable created by Dynamic Linq based on this SelectArgs WhereClause and parameter values.</returns>
    public IQueryable ApplySortExpression(IQueryable pQuery) {
      // SortExpression never returns null, so only an empty string skips the OrderBy.
      if (!String.IsNullOrEmpty(this.SortExpression)) {
        return pQuery.OrderBy(this.SortExpression);
      } else {
        return pQuery;
      }
    }
    #endregion

    #region certify cache key requirements

    /// <summary>
    /// Controls if the cache key created by this object should attempt to
    /// self-discover consumer parameters.  See RegisterForCacheKey methods.
    /// 
    /// You can disable this and handle it yourself, but it is recommended
    /// to also use the RegisterForCacheKey methods in combination.
    /// </summary>
    public bool AutoRegisterCacheKey {
      get { return fAutoRegisterCacheKey; }
      set { fAutoRegisterCacheKey = value; }
    }

    /// <summary>
    /// Defaults to true. RegisterForCacheKey can only switch it off, never back on.
    /// </summary>
    private bool fAutoRegisterCacheKey = true;

    ///<summary>
    /// Registers a parameter used in your query that you want to contribute to the cache key. Some
    /// parameters for queries do not implement Equals, like DateTime objects, or may include
    /// modes that can add globalization and attribute contexts. Since the Entity relies
    /// on using Hash Codes, which rely on Equals. If the object might change, you might implement
    /// an Equals method yourself, but the data is more trouble than it is worth. Convert them into
    /// ToString representations yourself.
    /// 
    /// Same ToStrings will match cache keys and different cache keys won't match.  Don't
    /// just register a parameter as different values may have the same ToString value.
    /// 
    /// The values will be added to the cache key and the cache key will find
    /// a unique entry based upon uniqueness to return.
    /// </summary>
    /// <param name="pInfo">The parameter to generate a cache key. For return types that do not support Equals and GetHashCode, use ToString to convert it first.</param>
    /// <param name="pDisableAutoRegisterCacheKey">If true, then all intelligence to register parameter values is disabled, including actual queries and commands when the cache key is generated.</param>
    public void RegisterForCacheKey(object pInfo, bool pDisableAutoRegisterCacheKey) {
      // Always appended, even when an equal value is already present. Order of registration is the
      // order in the key.
      AdditionalParametersForUniqueness.Add(pInfo);
      if (pDisableAutoRegisterCacheKey)
        fAutoRegisterCacheKey = false;
    }
    private Boolean fDbCommandRegistered;
    private Boolean fQueryRegistered;

    /// <summary>
    /// Registers a DbCommand if this is the first registration.
    /// This creates a cache key by extracting the full syntax, parameters and their values and adding
    /// them as unique identifiers. Since the command text and all parameters and their values
    /// is included, atomic registrations are skipped because they are derived from the
    /// Entity generating the command.
    /// </summary>
    /// <param name="pDbCommand">The DbCommand that was produced by a DbContext class's query generation code.</param>
    public void RegisterForCacheKey(DbCommand pDbCommand) {
      // Only the first command is recorded. The flag is set even if a later call brings a
      // different command.
      if (!fDbCommandRegistered) {
        // reviewing the content of the parameters for the uniqueness
        AdditionalParametersForUniqueness.Add(pDbCommand.CommandText);
        foreach (DbParameter _Param in pDbCommand.Parameters) {
          // The parameter is written as "name=value" using the value's ToString. For example,
          // "@p0=42".
          AdditionalParametersForUniqueness.Add(_Param.ParameterName + "=" + _Param.Value);
        }
      }
      // Once set, CacheKey skips the sort and Where text, because the command text already
      // describes them.
      fDbCommandRegistered = true;
    }
    /// <summary>
    /// Registers an IQueryable if this is the first registration.
    /// This creates a cache key because the ToString implementation offers a generic solution
    /// to fully describe the query.  If you have some other context requirement, like a
    /// unique session ID or current UTC time, implement an AdditionalParametersForUniqueness
    /// for it.
    /// </summary>
    /// <param name="pQuery">An IQueryable. You can cast from an ObjectQuery&lt;TEntity&gt; or use my overload method.</param>
    public void RegisterForCacheKey(IQueryable pQuery) {
      if (!fQueryRegistered) {
        try {
          AdditionalParametersForUniqueness.Add(pQuery.ToString());
          // The flag is set only after ToString succeeds. A query that cannot be turned into text
          // leaves it unset, so a later registration can still succeed.
          fQueryRegistered = true;
        } catch (NotSupportedException) {
          // Not you can't always turn an IQueryable into a string
        }
      }

    }
    /// <summary>
    /// Registers a native typed Query object (e.g. entities.Set&lt;TEntity&gt;()) if this is the first registration.
    /// This creates a cache key because the ToString implementation offers a generic solution
    /// to fully describe the query.  If you have some other context requirement, like a
    /// unique session ID or current UTC time, implement an AdditionalParametersForUniqueness
    /// for it.
    /// </summary>
    /// <param name="pQuery">an ObjectQuery&lt;TEntity&gt; value.</param>
    public void RegisterForCacheKey<TEntity>(ObjectQuery<TEntity> pQuery) {
      if (!fQueryRegistered) {
        try {
          // Uses the store command text that Entity Framework would send, which covers the filter
          // and sort.
          AdditionalParametersForUniqueness.Add(pQuery.ToTraceString());
          fQueryRegistered = true;
        } catch (NotSupportedException) {
          // Not you can't always turn an IQueryable into a string
        }
      }
    }
    /// <summary>
    /// Generates a cache key unique for the WhereClause and context.
    /// 
    /// Only uses a SortExpression and WhereClause if the developer hasn't registered a query.
    /// </summary>
    /// <param name="pKey"></param>
    public virtual void CacheKey(StringBuilder pKey) {
      // Not included ColumnsToReturn because we always save the full record.
      // MapAliasToColumnName and AdditionalParametersForUniqueness are in the cachename
      pKey.Append(EntityCacheName);
      pKey.Append("|");
      pKey.Append(this.StartRowIndex);
      pKey.Append("|");
      pKey.Append(this.MaximumRows);
      pKey.Append("|");
      // Paging is critical for the cache key
      if (!fDbCommandRegistered && !fQueryRegistered) { // the developer hasn't handled either or their parameters
        if (!this.fAutoRegisterCacheKey) {
          // Without automatic registration, the sort expression and where clause
          // describe the query in the key.
          pKey.Append(SortExpression);
          pKey.Append("|");
          if (fWhereClause != null && this.HasWhereClause) {
            this.WhereClause.CacheKey(pKey);
          }
        }
      }
      // Extra parameters are appended in the order they were registered, so the same values in
      // another order give a different key.
      if (fAdditionalParametersForUniqueness != null) {
        foreach (object _Param in fAdditionalParametersForUniqueness) {
          pKey.Append("|");
          pKey.Append(_Param);
        }
      }
    }
    #endregion
    #region GetHashCode

    /// <summary>
    /// Returns if its values match the pCompareTo SelectArgs object.
    /// </summary>
    /// <param name="pCompareTo"></param>
    /// <returns></returns>
    public override bool Equals(object pCompareTo) {
      // A non-SelectArgs argument falls back to reference equality.
      SelectArgs _SA = pCompareTo as SelectArgs;
      if (_SA == null)
        return base.Equals(pCompareTo);
      else {
        // _CacheKey includes EntityCacheName and AdditionalParametersForUniqueness
        // check against them directly because we may not provide them in anonymous caching.
        if (this.EntityCacheName != null && _SA.EntityCacheName != null) {
          if (!this.EntityCacheName.Equals(_SA.EntityCacheName)) {
            return false;
          }
        } else if (this.EntityCacheName != _SA.EntityCacheName) {
          return false;
        }
        // Paging takes part in equality, matching its place in the cache key.
        if (this.StartRowIndex != _SA.StartRowIndex || this.MaximumRows != _SA.MaximumRows) {
          return false;
        }
        // SortExpression is never null, so this compares the two strings directly. Null and empty
        // sort are equal.
        if (this.SortExpression != null && _SA.SortExpression != null) {
          if (!this.SortExpression.Equals(_SA.SortExpression)) {
            return false;
          }
        } else if (this.SortExpression != _SA.SortExpression) {
          return false;
        }
        // If either is null, these four settings indicate the that the whereclause doesn't match.  If you want more
        // flexibility here, just implement your own cache based on what you need.  The EntityCache is public
        // and works without SelectArgs, so you only need to pass it a cache key.
        if (this.HasWhereClause && _SA.HasWhereClause) {
          if (!this.WhereClause.Equals(_SA.WhereClause)) {
            return false;
          }
        } else if (this.HasWhereClause != _SA.HasWhereClause) {
          return false;
        }
        // skip FilterExpressions and ColumnsToReturn.
        return true;  // everything matches
      }
    }
    /// <summary>
    /// Allocates a cache key string and then returns its hash code.
    /// </summary>
    /// <returns>The cache key based on multiple values.</returns>
    public override int GetHashCode() {
      // The hash comes from the full cache key, so anything that changes CacheKey output,
      // including later registrations, changes the hash.
      StringBuilder _Key = new StringBuilder();
      this.CacheKey(_Key);
      return _Key.ToString().GetHashCode();
    }
    #endregion

    #region ISerializable Members

    /// <summary>
    /// Used for version control to support persistence in appplications
    /// like Versioning-based caches.
    /// </summary>
    /// <param name="pInfo"></param>
    /// <param name="pContext"></param>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    internal SelectArgs(SerializationInfo pInfo, StreamingContext pContext) {
      // Each optional value is read only when its matching has-flag was written true. The key
      // names must stay in step with GetObjectData.
      if (pInfo.GetBoolean("SA_HWC")) {
        fWhereClause = (WhereClause)pInfo.GetValue("SA_WC", typeof(WhereClause));
      }
      if (pInfo.GetBoolean("SA_HFE")) {
        fFilterExpressions = (FilterExpressionContainer)pInfo.GetValue("SA_FE", typeof(FilterExpressionContainer));
      }
      // SortExpression is written through its getter, so a null sort comes back as empty.
      fSortExpression = pInfo.GetString("SA_SE");
      fMaximumRows = pInfo.GetInt32("SA_MR");
      // Several members are not restored and return to their defaults: ColumnsToReturn,
      // EntityCache, Expansion, IncludeInQueryFunction, RetrieveTotalRowCount, TotalRowCount,
      // EnableDefaultSortExpression, AutoRegisterCacheKey and the registration flags.
      this.StartRowIndex = pInfo.GetInt32("SA_SRI");
      fEnableEntityCache = pInfo.GetBoolean("SA_EC");
      fEntityCacheName = pInfo.GetString("SA_ECN");
      if (pInfo.GetBoolean("SA_HEICP")) {
        fEntityCacheItemPolicy = (EntityCacheItemPolicy)pInfo.GetValue("SA_ECIP", typeof(EntityCacheItemPolicy));
      }
      if (pInfo.GetBoolean("SA_HAPFU")) {
        fAdditionalParametersForUniqueness = (ArrayList)pInfo.GetValue("SA_APFU", typeof(ArrayList));
      }
    }

    /// <summary>
    /// Version Control, used for copying between Session and ViewState and Versioning-based caches
    /// </summary>
    /// <param name="pInfo"></param>
    /// <param name="pContext"></param>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    void ISerializable.GetObjectData(SerializationInfo pInfo, StreamingContext pContext) {
      // A WhereClause that is not set up is not written, so it comes back as null.
      pInfo.AddValue("SA_HWC", this.HasWhereClause);
      if (this.HasWhereClause) {
        pInfo.AddValue("SA_WC", this.WhereClause);
      }
      pInfo.AddValue("SA_HFE", this.HasFilterExpressions);
      if (this.HasFilterExpressions) {
        pInfo.AddValue("SA_FE", this.FilterExpressions);
      }
      pInfo.AddValue("SA_SE", this.SortExpression);
      pInfo.AddValue("SA_MR", this.MaximumRows);
      pInfo.AddValue("SA_SRI", this.StartRowIndex);
      pInfo.AddValue("SA_EC", this.EnableEntityCache);
      pInfo.AddValue("SA_ECN", this.EntityCacheName);
      // A has-flag is written before each optional value, so the reader never asks for a key that
      // is absent.
      pInfo.AddValue("SA_HEICP", fEntityCacheItemPolicy != null);
      if (fEntityCacheItemPolicy != null) {
        pInfo.AddValue("SA_ECIP", fEntityCacheItemPolicy);
      }
      pInfo.AddValue("SA_HAPFU", fAdditionalParametersForUniqueness != null);
      if (fAdditionalParametersForUniqueness != null) {
        pInfo.AddValue("SA_APFU", fAdditionalParametersForUniqueness);
      }
    }

    #endregion
  }
}
