using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using GarlaNia.DataSources.Descriptors;
using System.Data.Common;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using GarlaNia.DataSources.DataContext;
using System.Data.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GarlaNia.DataSources.EntityCache;

namespace GarlaNia.DataSources.EntityDAO {
  /// <summary>An abstract class that creates a Data Access Object (DAO) that uses ADO.Net and works with a mapping class to generate or execute SQL commands against Data Sources.</summary> 
  public abstract class ADOEntityDAO<TEntity> : QueryableEntityDAO<TEntity> 
                                                where TEntity : class, new() {
    /// <summary>
    ///  A Regular Expression constant that identies any text in the WHERE clause, SELECT
    ///  clause or FROM clauses which is a token. It captures the name of the property
    ///  as named group value "tokenname". Tokens are identified like "{PropertyName}"
    /// </summary>
    private static Regex fTokensInClauseRegEx = new Regex(@"\{(?<tokenname>\w+)\}(?<output>\s(OUT)(PUT)?)?", RegexOptions.Compiled);

    /// <summary>
    /// Default INSERT Command template that is given {0}=table name, {1} = list of columns, {2} = matching parameters
    /// Override ADOEntityDAO.GetInsertStatementTemplate() to change it.
    /// </summary>
    protected const string cInsertStatementTemplate = "INSERT INTO {0} ({1}) VALUES ({2})";

    /// <summary>
    /// Default UPDATE Command template that is given {0}=table name, {1} = changed columns/paramters list, {2} = match primary keys
    /// Override ADOEntityDAO.GetUpdateStatementTemplate() to change it.
    /// </summary>
    protected const string cUpdateStatementTemplate = "UPDATE {0} SET {1} WHERE {2}";

    /// <summary>
    /// Default DELETE Command template that is given {0}=table name, {1} = match primary keys
    /// Override ADOEntityDAO.GetDeleteStatementTemplate() to change it.
    /// </summary>
    protected const string cDeleteStatementTemplate = "DELETE FROM {0} WHERE {1}";

    /// <summary>A token that represents the Sort Expression used for Select logic. The default value is "{SORTEXPRESSION}".</summary>
    public static string cDefaultSortExpressionToken = "{SORTEXPRESSION}";

    private string fConnectionString;
    private DbConnectionType fDbConnectionType = DbConnectionType.Unknown;


    private string fColumnsForSelectCommand = null;



    public ADOEntityDAO (object pDataContext) :
      this (pDataContext, "") {
    }

    public ADOEntityDAO (Type pDataContextType):
     this (pDataContextType, "") {
    }

    public ADOEntityDAO (object pDataContext, string pConnectionStringName) :
       base (pDataContext) {
      InitParameters (pConnectionStringName);
    }

    public ADOEntityDAO (Type pDataContextType, string pConnectionStringName) :
      base (pDataContextType) {
      InitParameters (pConnectionStringName);
    }

    protected void InitParameters (string pConnectionStringName) {
      // An ADODataContext supplies both the connection string and the type, and the connection
      // string name is then ignored.
      ADODataContext lADODataContext = DataContext as ADODataContext;
      if (lADODataContext != null) {
        fConnectionString = lADODataContext.ConnectionString;
        fDbConnectionType = lADODataContext.DbConnectionType;
      } else {
        // Without an ADODataContext a connection string name is required; the empty default from
        // the shorter constructors throws here.
        if (String.IsNullOrEmpty (pConnectionStringName)) {
          throw new ArgumentException ("ConnectionString is unknown. Either pass in an ADODataContext or use the constructor with the ConnectionStringName parameter. It identifies an element of the ConnectionStrings section in web.config.");
        }
        DbConnectionType lDbConnectionType;
        fConnectionString = Misc.GetConnectionString (pConnectionStringName, out lDbConnectionType);
        fDbConnectionType = lDbConnectionType;
      }
    }

    /// <summary>Returns the ConnectionString to the database. It is assigned after construction.</summary>
    protected string ConnectionString {
      get {
        return fConnectionString;
      }
    }

    /// <summary>Declares the type of ADO.Net Connection used. Based on that value, all creation of DbCommands, DbParameters, etc. are of that type of connection. It is assigned after construction.</summary>
    public DbConnectionType DbConnectionType {
      get {
        return fDbConnectionType;
      }
      set {
        fDbConnectionType = value;
      }
    }

#region Select Methods

    protected virtual IEnumerable<TEntity> ExecuteSelectCommand (string pSelectStatement, TEntity pEntity, SelectArgs pSelectArgs) {
      DbCommand lSelectDbCommand = CreateCommandObject ();
      // Tokens become parameters only when an entity supplies values; with no entity the statement
      // is sent as is, tokens included.
      if (pEntity != null) {
        lSelectDbCommand.CommandText = ConvertTokensToParameters (lSelectDbCommand, pSelectStatement, pEntity);
      } else {
        lSelectDbCommand.CommandText = pSelectStatement;
      }
      return ExecuteSelectCommand (lSelectDbCommand, pSelectArgs);
    }

    protected override object PrepareQueryFromSelectArgs (SelectArgs pSelectArgs) {
      // Filter expressions are handled by the base query path; only SelectArgs without them build
      // an ADO.NET command.
      if (pSelectArgs.HasFilterExpressions) {
        return base.PrepareQueryFromSelectArgs (pSelectArgs);
      }
      DbCommand lSelectDbCommand = CreateCommandObject ();
      SelectStatementBuilder<TEntity> lBuilder = new SelectStatementBuilder<TEntity> ();

      lBuilder.MakeSelectStatement (lSelectDbCommand, pSelectArgs, this);

      return lSelectDbCommand;
    }

    public override IEnumerable QueryAndConvertToEntities (object pDbCommand, SelectArgs pSelectArgs) {

      // The query is either a LINQ IQueryable from the base class or a DbCommand built in
      // PrepareQueryFromSelectArgs.
      if (pDbCommand is IQueryable) {
        return base.QueryAndConvertToEntities (pDbCommand, pSelectArgs);
      } else {
        // All rows are loaded into a DataTable before enumeration; entities are created lazily as
        // the caller enumerates.
        DataTable lDataTable = ExecuteQuery ((DbCommand)pDbCommand);

        Type lGenericTypeDef = typeof (DataRowToEntityEnumerable<>);
        Type lTypeForEnumerable = lGenericTypeDef.MakeGenericType (typeof (TEntity), this.GetType ());

        // The enumerable is built through reflection with the runtime DAO type as TEntityDAO, so
        // the constructor is looked up with this.GetType() rather than the base type.
        ConstructorInfo lConstructor = lTypeForEnumerable.GetConstructor (new Type[] { this.GetType (), typeof (DataTable), typeof (MapAliasToColumnName) });
        // The alias map is passed only when SelectArgs has one; null makes ConvertRowToEntity read
        // each column by its own name.
        Object lEnumerable = lConstructor.Invoke (new object[] { this, lDataTable, pSelectArgs.HasMapAliasToColumnName ? pSelectArgs.MapAliasToColumnName : null });
        return (IEnumerable)lEnumerable;
      }
    }


    public override void RegisterForCacheKey (object pQuery, SelectArgs pSelectArgs) {
      if (pQuery is DbCommand) {
        pSelectArgs.RegisterForCacheKey ((DbCommand)pQuery);
      } else {
        base.RegisterForCacheKey (pQuery, pSelectArgs);
      }
    }

    /// <summary>
    /// Converts the current row of a data table into an entity.
    /// </summary>
    /// <param name="pRow"></param>
    /// <param name="pMapAliasToColumnName"></param>
    protected virtual TEntity ConvertRowToEntity (DataTable pDataTable, DataRow pRow, MapAliasToColumnName pMapAliasToColumnName) {
      TEntity lEntity = CreateEntity ();
      BaseEntityDescriptor lEntityDescriptor = GetEntityDescriptor ();
      foreach (ColumnDescriptor lCAPI in lEntityDescriptor.Columns) {
        String lColumName = lCAPI.ColumnName;
        String lAliasForColumn;
        // An alias registered for the column name replaces it when reading the row, matching the
        // "AS alias" written by ConvertSelectArgsColumns.
        if (pMapAliasToColumnName != null && pMapAliasToColumnName.TryGetValue (lCAPI.ColumnName, out lAliasForColumn)) {
          lColumName = lAliasForColumn;
        }
        // Columns missing from the result set, such as those left out of a chosen column list,
        // leave the property at its default.
        if (pDataTable.Columns.Contains (lColumName)) {
        try {
            // DBNull values are skipped, so the property keeps the value CreateEntity gave it.
            if (!pRow.IsNull (lColumName)) {
              Object lDbValue = pRow[lColumName];

              Misc.ApplyValueToPropertyInfo (lEntity, lCAPI.PropertyInfo, lDbValue);
            }
          } catch (Exception lException) {
            ReportException (lException);
          }
        }
      }
      return lEntity;
    }

    /// <summary>
    /// Creates the select command and parameters for the SelectArgs.
    /// </summary>
    public void MakeSelectStatement (DbCommand pSelectDbCommand, SelectArgs pSelectArgs) {
      SelectStatementBuilder<TEntity> lBuilder = new SelectStatementBuilder<TEntity> ();
      lBuilder.MakeSelectStatement (pSelectDbCommand, pSelectArgs, this);
    }

    public class DataRowToEntityEnumerable<TEntityDAO> : IEnumerable
                      where TEntityDAO : ADOEntityDAO<TEntity> {
      private TEntityDAO fOwner;
      private DataTable fDataTable;
      private MapAliasToColumnName fMapAliasToColumnName;
      public DataRowToEntityEnumerable (TEntityDAO pOwner, DataTable pDataTable, MapAliasToColumnName pMapAliasToColumnName) {
        fOwner = pOwner;
        fDataTable = pDataTable;
        fMapAliasToColumnName = pMapAliasToColumnName;
      }

      public IEnumerator GetEnumerator () {
        return new DataRowToEntityEnumerator<TEntityDAO> (fOwner, fDataTable, fMapAliasToColumnName);
      }
    }

    /// <summary>
    /// An IEnumerator that works on a DataTable and converts each DataRow into an Entity.
    /// </summary>
    public class DataRowToEntityEnumerator<TEntityDAO> : IEnumerator
                     where TEntityDAO: ADOEntityDAO<TEntity> {
      private TEntityDAO fOwner;
      private DataTable fDataTable;
      private IEnumerator fDataRowsEnumerator ;
      private MapAliasToColumnName fMapAliasToColumnName;
      public DataRowToEntityEnumerator (TEntityDAO pOwner, DataTable pDataTable, MapAliasToColumnName pMapAliasToColumnName) {
        fOwner = pOwner;
        fDataTable = pDataTable;
        fMapAliasToColumnName = pMapAliasToColumnName;
      }

      public Object Current {
        get {
          // The row enumerator is created lazily in Current, MoveNext and Reset, so any of them
          // may be called first.
          if (fDataRowsEnumerator == null) {
            fDataRowsEnumerator = fDataTable.Rows.GetEnumerator();
          }
          DataRow lRow = (DataRow)fDataRowsEnumerator.Current;
          // The new entity here is not used; ConvertRowToEntity creates its own, so each read of
          // Current returns a new object for the same row.
          TEntity lEntity = fOwner.CreateEntity ();
          return fOwner.ConvertRowToEntity (fDataTable, lRow, fMapAliasToColumnName);
        }
      }

      public bool MoveNext () {
        if (fDataRowsEnumerator == null) {
          fDataRowsEnumerator = fDataTable.Rows.GetEnumerator ();
        }
        return fDataRowsEnumerator.MoveNext ();
      }

      public void Reset () {
        if (fDataRowsEnumerator == null) {
          fDataRowsEnumerator = fDataTable.Rows.GetEnumerator();
        }
        fDataRowsEnumerator.Reset ();
      }
    }

    #region SelectStatementBuilder

    public class SelectStatementBuilder<TEntity2>
       where TEntity2 : class, new() {
      public SelectStatementBuilder () {
      }

      public SelectStatementBuilder (String pSortExpression) {
        this.SortExpression = pSortExpression;
      }
      public SelectStatementBuilder (WhereClause pWhereClause) {
        this.WhereClause = pWhereClause;
      }
      public SelectStatementBuilder (WhereClause pWhereClause, String pSortExpression) {
        this.WhereClause = pWhereClause;
        this.SortExpression = pSortExpression;
      }

      /// <summary>
      /// Optional property to manually override the SELECT clause. 
      /// </summary>
      public String SelectClause { get; set; }
      /// <summary>
      /// Optional property to manually override the FROM Clause.
      /// </summary>
      public String FromClause {get; set;}

      /// <summary>
      /// Optional propety. Use until you migrate to MakeSelectStatement.
      /// </summary>
      public WhereClause WhereClause { get; set; }
      /// <summary>
      /// Optional propety. Use until you migrate to MakeSelectStatement.
      /// </summary>
      public String SortExpression {get; set;}




      /// <summary>
      /// Creates the select command and parameters to use to access the data
      /// in the database.
      /// </summary>
      public void MakeSelectStatement (DbCommand pSelectDbCommand, SelectArgs pSelectArgs, ADOEntityDAO <TEntity2> pOwner) {



        StringBuilder lset = new StringBuilder ();
        lset.Append ("SELECT ");

        if (String.IsNullOrEmpty (SelectClause)) {
          lset.Append (pOwner.GetColumnsToReturn (pSelectArgs));
        } else {
          lset.Append (SelectClause);
        }

        lset.Append (" FROM ");
        if (String.IsNullOrEmpty (FromClause)) {
          lset.Append (pOwner.TableName);
        } else {
          lset.Append (FromClause);
        }



        // A WhereClause set on the builder takes precedence and is appended as text without going
        // through ConvertWhereClause, so its tokens are not converted and no parameters are added
        // here.
        if (WhereClause != null && WhereClause.IsSetup) {
          lset.Append (" WHERE ");
          lset.Append (WhereClause);
        } else if (pSelectArgs.HasWhereClause) {
          String lSelectWhereClause = pOwner.ConvertWhereClause (pSelectDbCommand, pSelectArgs.WhereClause);
          if (!String.IsNullOrEmpty (lSelectWhereClause)) {
            lset.Append (" WHERE ");
            lset.Append (lSelectWhereClause);
          }
        }

        // A builder SortExpression wins; otherwise SelectArgs supplies its sort expression,
        // falling back to the DAO's default; an empty result leaves out ORDER BY.
        String lSortExpression = String.IsNullOrEmpty (SortExpression) ? pSelectArgs.GetSortExpression (pOwner.GetDefaultSortExpression ()) : SortExpression;
        if (!String.IsNullOrEmpty (lSortExpression)) {
          lset.Append (" ORDER BY ");
          lset.Append (lSortExpression);
        }

        pSelectDbCommand.CommandText = lset.ToString ();
      }


    } // SelectStatementBuilder
    #endregion // SelectStatementBuilder





#endregion Select methods


#region tokens and properties within an SQL clause

    /// <summary>
    /// Converts all the tokens into Parameters within a SQL statement.
    /// </summary>
    /// <param name="pDbCommand"></param>
    /// <param name="pClause"></param>
    /// <param name="pEntity"></param>
    protected string ConvertTokensToParameters (DbCommand pDbCommand, String pClause, Object pEntity) {
      MatchCollection lMatches = fTokensInClauseRegEx.Matches (pClause);
      if (lMatches != null && lMatches.Count > 0) {
        BaseEntityDescriptor lDescriptor = GetEntityDescriptor ();
        // Must count only the number of unique parameter names
        List<String> lKnownNames = new List<String> ();
        foreach (Match lMatch in lMatches) {
          String lPropertyName = lMatch.Groups["tokenname"].Value;
          if (!lKnownNames.Contains (lPropertyName)) {
            lKnownNames.Add (lPropertyName);
            // The optional " OUT"/" OUTPUT" suffix is only read from the first occurrence of a
            // token; a later occurrence with OUTPUT is skipped and does not change the direction.
            bool lIsOutput = lMatch.Groups["output"].Success;

            ColumnDescriptor? lCAPI = lDescriptor.FindByPropertyName (lPropertyName);
            if (lCAPI != null) {
              // The parameter name is null, so ColumnParameterArgs names it "@parm" + ColumnName;
              // two tokens mapped to the same column would therefore produce the same parameter
              // name.
              ColumnParameterArgs lParameterArgs = new ColumnParameterArgs ((ColumnDescriptor)lCAPI, lCAPI ?.GetValue (pEntity),
                null, this.DbConnectionType);
              // Every occurrence of the token is replaced here, so a property repeated in the
              // clause gets one shared parameter; later matches of the same name are skipped by
              // lKnownNames.
              pClause = pClause.Replace ("{" + lPropertyName + "}", lParameterArgs.ParameterName);

              if (lIsOutput)
                lParameterArgs.DbParameter.Direction = ParameterDirection.InputOutput;

              pDbCommand.Parameters.Add (lParameterArgs.DbParameter);
            } else {
              throw new ArgumentException ("Cannot find a property name that matches the token {" + lPropertyName + "} on the type [" + lDescriptor.EntityType.FullName + "]. Confirm the spelling and case of the characters. It requires a case senstive match.");
            }
          }
        }
      }
      return pClause;
    }

    /// <summary>
    /// Converts all the tokens that represent Property names into Parameters within an SQL statement.
    /// </summary>
    /// <param name="pDbCommand"></param>
    /// <param name="pClause"></param>
    /// <param name="pMapTokensToValues"></param>
    protected virtual string ConvertTokensToParameters (DbCommand pDbCommand, String pClause, MapTokensToValues pMapTokensToValues) {
      MatchCollection lMatches = fTokensInClauseRegEx.Matches (pClause);
      if (lMatches != null && lMatches.Count > 0) {
        BaseEntityDescriptor lDescriptor = GetEntityDescriptor ();
        // Must count only the number of unique parameter names
        List<String> lKnownNames = new List<String> ();
        foreach (Match lMatch in lMatches) {
          String lTokenKey = lMatch.Groups["tokenname"].Value;
          if (!lKnownNames.Contains (lTokenKey)) {
            lKnownNames.Add (lTokenKey);
            bool lIsOutput = lMatch.Groups["output"].Success;
            String lPropertyName;
            Object lValue;
            // Tokens absent from the map are left in the clause unchanged and no parameter is
            // added; only mapped tokens whose property is missing throw.
            if (pMapTokensToValues.TryGetValues (lTokenKey, out lPropertyName, out lValue)) {

              ColumnDescriptor? lCAPI = lDescriptor.FindByPropertyName (lPropertyName);
              if (lCAPI != null) {
                // Its safe to use the tokenname as the parameter name since its syntax must match the name convention for SQL
                // and its unique for this SQL Statement.
                String lParameterName = "@parm" + lTokenKey;
                ColumnParameterArgs lParameterArgs = new ColumnParameterArgs ((ColumnDescriptor)lCAPI, lValue, lParameterName, 
                  this.DbConnectionType);
                pClause = pClause.Replace ("{" + lTokenKey + "}", lParameterArgs.ParameterName);

                if (lIsOutput)
                  lParameterArgs.DbParameter.Direction = ParameterDirection.InputOutput;

                pDbCommand.Parameters.Add (lParameterArgs.DbParameter);
              } else {
                throw new ArgumentException ("Cannot find a Property named [" + lPropertyName + "] in the class " + lDescriptor.EntityType.FullName + " that matches the token {" + lTokenKey + "}. Confirm the spelling and case of the characters. It requires a case senstive match.");
              }
            }
          }
        }
      }
      return pClause;
    }
    #endregion


    /// <summary>
    /// Converts the {SORTEXPRESSION} token in the SQL Clause to any Sort Expression from SelectArgs or the default.
    /// </summary>
    /// <param name="pClause"></param>
    protected string ConvertSortExpressionToken (String pClause, SelectArgs pSelectArgs) {
      PrepareSortExpression (pSelectArgs);
      // PrepareSortExpression runs first so SelectArgs.SortExpression is set before the token is
      // replaced.
      return pClause.Replace (cDefaultSortExpressionToken, pSelectArgs.SortExpression);
    }

    /// <summary>
    /// Converts tokens in the where clause and adds the DbParameters.
    /// </summary>
    /// <param name="pDbCommand"></param>
    /// <param name="pWhereClause"></param>
    /// <returns>the WhereClause to use</returns>
    protected virtual string ConvertWhereClause (DbCommand pDbCommand, WhereClause pWhereClause) {
      String lWhereClause = pWhereClause.Clause;
      if (String.IsNullOrEmpty (lWhereClause)) {
        // An empty clause returns before any parameters are added, and the caller then omits the
        // WHERE keyword entirely.
        return String.Empty;
      }

      BaseEntityDescriptor lDescriptor = GetEntityDescriptor ();

      MatchCollection lMatches = fTokensInClauseRegEx.Matches (lWhereClause);

      if (lMatches != null && lMatches.Count > 0) {
        // No dedupe here: Replace already removed all occurrences on the first match, so a
        // repeated token just replaces nothing on later passes.
        foreach (Match lMatch in lMatches) {
          String lPropertyName = lMatch.Groups["tokenname"].Value;
          ColumnDescriptor? lCAPI = lDescriptor.FindByPropertyName (lPropertyName);
          if (lCAPI != null) {
            // Where-clause tokens become column names, not parameters; the values come from the
            // WhereClause's own parameters added below.
            lWhereClause = lWhereClause.Replace ("{" + lPropertyName + "}", ((ColumnDescriptor)lCAPI).ColumnName);
          } else {
            throw new ArgumentException ("Cannot find a property name that matches the token {" + lPropertyName + "} on the type [" + lDescriptor.EntityType.FullName + "]. Confirm the spelling and case of the characters. It requires a case senstive match.");
          }
        }
      }

      // Runs even when the clause has no tokens, so the WhereClause's parameters are always
      // attached to the command once a non-empty clause is returned.
      pWhereClause.AddDBParameters (this.DbConnectionType, pDbCommand);
      return lWhereClause;
    }

    /// <summary>
    /// Creates the column name list to return with the Select statement.
    /// </summary>
    /// <param name="pSelectArgs"></param>
    protected virtual string GetColumnsToReturn (SelectArgs pSelectArgs) {
      if (pSelectArgs.HasColumnsToReturn) {
        return ConvertSelectArgsColumns(pSelectArgs);
      } else if (fColumnsForSelectCommand == null) {
        BaseEntityDescriptor lEntityDescriptor = GetEntityDescriptor ();

        List<ColumnDescriptor> lCalcColumns = lEntityDescriptor.CalculatedColumns ();
        if (lCalcColumns.Count == 0) {
          fColumnsForSelectCommand = "*";
        } else {
          StringBuilder lBuf = new StringBuilder ();
          // Calculated columns are appended after "*", e.g. "*,A+B AS Total"; calculated columns
          // with an empty Expression are skipped.
          lBuf.Append ("*");
          foreach (ColumnDescriptor lCAPI in lCalcColumns) {
            if (!String.IsNullOrEmpty (lCAPI.CalculatedColumnDbInfoAttribute.Expression)) {
              lBuf.Append (",");
              lBuf.Append (lCAPI.CalculatedColumnDbInfoAttribute.Expression);
              lBuf.Append (" AS ");
              lBuf.Append (lCAPI.ColumnName);
            }
          }
          fColumnsForSelectCommand = lBuf.ToString ();
        }
      }
      return fColumnsForSelectCommand;
    }

    protected String ConvertSelectArgsColumns (SelectArgs pSelectArgs) {
      bool lFoundPrimayKey = false;
      StringBuilder lBuf = new StringBuilder ();
      bool lFirst = true;
      foreach (SelectArgs.ColumnToReturn lColumn in pSelectArgs.ColumnsToReturn) {
        if (!lFirst)
          lBuf.Append (",");
        lFirst = false;

        lBuf.Append (lColumn.ColumnDescriptor.ColumnName);

        // Now add the output column that might have an alias
        if (!String.IsNullOrEmpty (lColumn.AliasName)) {
          lBuf.Append (" AS ");
          lBuf.Append (lColumn.AliasName);
        }

        if (!lFoundPrimayKey) {
          if (lColumn.ColumnDescriptor.IsPrimaryKey) {
            lFoundPrimayKey = true;
          }
        }
      }

      // When the requested columns have no primary key and the entity cache is a
      // SharedEntitiesCache, this throws; other caches accept the list as built.
      if (!lFoundPrimayKey) {
        var lCacheAPI = GetEntityCache (pSelectArgs, true);
        if (lCacheAPI.GetType ().IsForGenericTypes (typeof (SharedEntitiesCache<,>))) {
          throw new Exception ("The Select method has requested a column list that lacks a primary key. Switch from using a SharedEntitiesCache to SnapshotEntityCache.");
        }
      }


      return lBuf.ToString ();
    }

    /// <summary>
    /// Creates a where clause and parameters from the properties that are primary keys in an entity.
    /// </summary>
    /// <param name="pEntity"></param>
    public WhereClause GetWhereClauseForPrimaryKeys (TEntity pEntity) {
      ColumnParameters lColumnParameters = new ColumnParameters (this.DbConnectionType,
                                                     TableName, 
                                                     GetEntityDescriptor (), 
                                                     pEntity,
                                                     (pCAPI) => { return pCAPI.IsPrimaryKey; },
                                                     null);
      return GetWhereClauseFromColumnParameters (lColumnParameters);
    }

    /// <summary>
    /// Creates a where clause and parameters from the ColumnParameters. 
    /// </summary>
    /// <param name="pColumnParameters"></param>
    public WhereClause GetWhereClauseFromColumnParameters (ColumnParameters pColumnParameters) {
      Dictionary<String, Object> lAndAttribs = new Dictionary<string, object> ();
      foreach (ColumnParameterArgs lColumnParameter in pColumnParameters) {
        // Any column in the list with a null value throws, not only primary keys; callers pass a
        // primary-key filter so the message refers to keys.
        if (lColumnParameter.ColumnValue == null) {
          throw new ArgumentException ("A null value was found in the " + lColumnParameter.ColumnDescriptor.PropertyInfo.Name + " property of the [" + typeof (TEntity).FullName + "] object. Null values are not allowed in primary keys. You may have forgotten to assign the property's value.");
        }

        // A parameter already attached is not added again, so its column is also left out of the
        // dictionary and the returned WhereClause.
        if (!lColumnParameter.DbParameterAttached) {
          lAndAttribs.Add (lColumnParameter.ColumnDescriptor.PropertyInfo.Name, lColumnParameter.ColumnValue);
          lColumnParameter.DbParameterAttached = true;
        }
      }
      return new WhereClause (lAndAttribs, GetEntityDescriptor ());
    }


    /// <summary>
    /// Creates a Command from any SQL Statement.
    /// </summary>
    /// <param name="pSQLStatement">The SQL Statement to use ie: "SELECT * FROM {DYNAMIC_TABLE_NAME}"</param>
    /// <param name="pEntity">The entity to use.</param>
    /// <returns>The loaded Command that is be able to retrieve data and fill the Entity</returns>
    protected virtual DbCommand CreateCommandFromStatement (String pSQLStatement, TEntity pEntity, SelectArgs pSelectArgs) {
      DbCommand lCommand = CreateCommandObject ();
      // The sort token is replaced before property tokens; as a regex match {SORTEXPRESSION} would
      // otherwise be taken for a property name and throw.
      lCommand.CommandText = ConvertTokensToParameters (lCommand, ConvertSortExpressionToken (pSQLStatement, pSelectArgs), pEntity);

      return lCommand;
    }

    /// <summary>
    /// Creates a Command from any SQL Statement. The PropertyValues are defined by key which is the PropertyName 
    /// followed by the value.
    /// </summary>
    /// <param name="pSQLStatement"></param>
    /// <param name="pMapTokensToValues"></param>
    protected virtual DbCommand CreateCommandFromStatement (string pSQLStatement, MapTokensToValues pMapTokensToValues, SelectArgs pSelectArgs) {
      DbCommand lCommand = CreateCommandObject ();
      lCommand.CommandText = ConvertTokensToParameters (lCommand, ConvertSortExpressionToken (pSQLStatement, pSelectArgs), pMapTokensToValues);
      return lCommand;
    }

#region INSERT, UPDATE, DELETE operations

    /// <summary>
    /// Creates an Insert SQL command. 
    /// Then the provider inserts that record into the database.
    /// </summary>
    /// <param name="pEntity"></param>
    protected override void ExecuteInsertCommand (TEntity pEntity) {
      ValidateEntity (pEntity, ChangeAction.Insert);
      ColumnParameters lInsertCmdParameters = new ColumnParameters (this.DbConnectionType, 
                                                        TableName, 
                                                        GetEntityDescriptor (), 
                                                        pEntity, 
                                                        ColumnParameters.WritableColumns,
                                                        null);

      DbCommand lInsertDbCommand = CreateCommandObject ();
      lInsertCmdParameters.PrepareInsertCommand (lInsertDbCommand, GetInsertStatementTemplate());

      int rowsAffected = ExecuteNonQuery (lInsertDbCommand);
      // Zero affected rows is treated as failure; with SET NOCOUNT ON in a trigger or procedure
      // the count may be reported differently.
      if (rowsAffected == 0)
        throw new Exception ("The record failed to be inserted.");

    }

    protected virtual String GetInsertStatementTemplate () {
      return cInsertStatementTemplate;
    }

    /// <summary>
    /// Creates an Update SQL command. It uses the changeable and primary keys
    /// to find and update the object. An example of the SQL generated is:
    /// UPDATE [txTable] SET [txNameOrAge]=@NameOrAge WHERE ([ID]=@ID)
    /// 
    /// Then the provider updates that record in the database.
    /// </summary>
    /// <param name="pEntity"></param>
    protected override void ExecuteUpdateCommand (TEntity pEntity) {
      ValidateEntity (pEntity, ChangeAction.Update);
      ColumnParameters lUpdateCmdParameters = new ColumnParameters (this.DbConnectionType, 
                                                        TableName, 
                                                        GetEntityDescriptor (), 
                                                        pEntity, 
                                                        ColumnParameters.WritableColumns,
                                                        null);
      DbCommand lUpdateDbCommand = CreateCommandObject ();
      lUpdateCmdParameters.PrepareUpdateCommand (lUpdateDbCommand, GetUpdateStatementTemplate());

      int rowsAffected = ExecuteNonQuery (lUpdateDbCommand);
      if (rowsAffected == 0)
        throw new Exception ("The record failed to be updated.");

    }

    protected virtual String GetUpdateStatementTemplate () {
      return cUpdateStatementTemplate;
    }


    /// <summary>
    /// Creates a Delete SQL command. It identifies the object to
    /// delete by locating the primary keys and putting in the WHERE clause.
    ///
    /// Then the provider deletes that record in the database.
    /// </summary>
    /// <param name="pEntity"></param>
    protected override void ExecuteDeleteCommand (TEntity pEntity) {
      ValidateEntity (pEntity, ChangeAction.Delete);
      // No column filter, so all columns are built but only primary keys are used in the WHERE.
      ColumnParameters lDeleteCmdParameters = new ColumnParameters (this.DbConnectionType, TableName, GetEntityDescriptor (), pEntity, null, null);
      DbCommand lDeleteDbCommand = CreateCommandObject ();
      lDeleteCmdParameters.PrepareDeleteCommand (lDeleteDbCommand, GetDeleteStatementTemplate());

      int rowsAffected = ExecuteNonQuery (lDeleteDbCommand);
      // Zero rows means no row matched the primary keys, and this throws.
      if (rowsAffected == 0)
        throw new Exception ("The record failed to be deleted.");

    }

    protected virtual String GetDeleteStatementTemplate () {
      return cDeleteStatementTemplate;
    }

    /// <summary>
    /// Class to hold a column, its value and the DbParameter created for it.
    /// </summary>
    public class ColumnParameterArgs {
      /// <summary>
      /// Constructor that remembers the parameter of the DbCommand and the value of the property.
      /// </summary>
      /// <param name="pColumnValue">The value of the property that represents the columns value.</param>
      public ColumnParameterArgs (ColumnDescriptor pColumnDescriptor, Object pColumnValue, String pParameterName, DbConnectionType pDbConnectionType) {
        ColumnDescriptor = pColumnDescriptor;
        DbParameterAttached = false;

        if (String.IsNullOrEmpty (pParameterName)) {
          ParameterName = "@parm" + pColumnDescriptor.ColumnName;
        } else {
          // A formatter may contain "{0}", which becomes the column name, e.g. "@p{0}" with column
          // ID gives "@pID"; without "{0}" the same name is used for every column.
          ParameterName = pParameterName.Replace ("{0}", pColumnDescriptor.ColumnName);
        }
        ColumnValue = pColumnValue;

        DbParameter lParm = null;

        switch (pDbConnectionType) {
          case DbConnectionType.Sql:
            // A null value is sent as DBNull.Value because ADO.NET treats a null parameter value
            // as not supplied.
            lParm = new SqlParameter (ParameterName, ColumnValue != null ? ColumnValue : DBNull.Value);
            // SqlDbType takes precedence over DbType for SQL Server; OLE DB uses only DbType.
            if (pColumnDescriptor.SqlDbType != null) {
              ((SqlParameter)lParm).SqlDbType = pColumnDescriptor.SqlDbType.Value;
            } else if (pColumnDescriptor.DbType != null) {
              lParm.DbType = pColumnDescriptor.DbType.Value;
            }
            break;
          case DbConnectionType.OleDb:
            lParm = new OleDbParameter (ParameterName, ColumnValue != null ? ColumnValue : DBNull.Value);
            if (pColumnDescriptor.DbType != null) {
              lParm.DbType = pColumnDescriptor.DbType.Value;
            }
            break;
          default:
            // Only Sql and OleDb connection types can build parameters; any other type throws.
            throw new NotSupportedException ("");
        }
        // Size is set only for a positive MaxLength, leaving the provider to infer the size
        // otherwise.
        if(pColumnDescriptor.MaxLength > 0)
          lParm.Size = pColumnDescriptor.MaxLength;
        
        DbParameter = lParm;
      }

      /// <summary>
      /// Holds the DbParameter that represents the parameter within a Select, Insert, Update or Delete command.
      /// The default ParameterName is "@parm"+ColumnName.
      /// </summary>
      public DbParameter DbParameter { get; set; }

      /// <summary>
      /// indicates if the DbParameter has been attached to the DbCommand.
      /// </summary>
      public bool DbParameterAttached { get; set; }

      /// <summary>
      /// Returns the column name of the ColumnDescriptor. Used for unit testing.
      /// </summary>
      public String ColumnName { get { return ColumnDescriptor.ColumnName; } }

      /// <summary>
      /// The value of the property that identifies the value of the column.
      /// </summary>
      public Object ColumnValue { get; set; }

      /// <summary>
      /// The name of the parameter. Provided for name matching and testing.
      /// </summary>
      public String ParameterName { get; set; }

      /// <summary>
      /// Returns True of this property is a Primary Key.
      /// </summary>
      public Boolean IsPrimaryKey { get { return ColumnDescriptor.IsPrimaryKey; } }

      /// <summary>
      /// The attributes provided my PropertyName
      /// </summary>
      public ColumnDescriptor ColumnDescriptor { get; private set; }
    }

    /// <summary>
    /// A list of ColumnParameterArgs. Provides the heavy lifting for helping to create Insert, Update and Delete commands, specifically when to include an item and setting up the parameters.
    /// </summary>
    public class ColumnParameters : List<ColumnParameterArgs> {

      #region Construction and Properties
      /// <summary>
      /// Constructor for unit testing. It generates all the parameters without any checks.
      /// </summary>
      /// <param name="pTableName"></param>
      /// <param name="pEntityDescriptor"></param>
      /// <param name="pEntity"></param>
      public ColumnParameters (String pTableName, BaseEntityDescriptor pEntityDescriptor, Object pEntity) 
                            : this (DbConnectionType.Sql, pTableName, pEntityDescriptor, pEntity, null, null) {
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="pDbConnectionType"></param>
      /// <param name="pEntity"></param>
      /// <param name="vMatchCAPI"></param>
      /// <param name="pParameterFormatter"></param>
      public ColumnParameters (DbConnectionType pDbConnectionType, String pTableName, BaseEntityDescriptor pEntityDescriptor, Object pEntity, MatchColumnDescriptor vMatchCAPI, String pParameterFormatter) {
        TableName = pTableName;
        Entity = pEntity;
        DbConnectionType = pDbConnectionType;
        Initialize (pEntityDescriptor, pDbConnectionType, vMatchCAPI, pParameterFormatter);
      }

      /// <summary>
      /// Provides the entity 
      /// </summary>
      public Object Entity { get; private set; }

      /// <summary>
      /// The name of the Table the entity corresponds to.
      /// </summary>
      public String TableName { get; private set; }

      /// <summary>
      /// The type of connection, so the proper insert command can be made
      /// </summary>
      public DbConnectionType DbConnectionType { get; private set; }

      #endregion


      /// <summary>
      /// Initializes the list of parameter information. Override if each derived class should
      /// have a different description of the parameters. You have access to the Entity.
      /// </summary>
      /// <param name="pEntityDescriptor"></param>
      /// <param name="vMatchCAPI">Delegate passed on construction. </param>
      protected virtual void Initialize (BaseEntityDescriptor pEntityDescriptor, DbConnectionType pDbConnectionType, MatchColumnDescriptor vMatchCAPI, String pParameterFormatter) {

        foreach (ColumnDescriptor lCAPI in pEntityDescriptor.Columns) {
          if (vMatchCAPI == null || vMatchCAPI(lCAPI)) {

            ColumnParameterArgs lArgs = new ColumnParameterArgs(lCAPI, lCAPI.GetValue(Entity),  pParameterFormatter,
                                                               this.DbConnectionType);

            this.Add (lArgs);
          }
        }
      }



      /// <summary>
      ///  Can be attached to MatchCAPI to indicate all writable columns are wanted.
      /// </summary>
      /// <param name="pCAPI"></param>
      public static bool WritableColumns (ColumnDescriptor pCAPI) {
        return !pCAPI.IsReadOnly && !pCAPI.IsCustomProperty;
      }

      /// <summary>
      /// Prepares a DbCommand for performing an Insert statement on a particular object.
      /// </summary>
      /// <param name="pInsertDbCommand"></param>
      /// <param name="pInsertCommandTemplate"></param>
      public void PrepareInsertCommand (DbCommand pInsertDbCommand, string pInsertCommandTemplate) {
        StringBuilder lColumns = new StringBuilder ();
        StringBuilder lParameters = new StringBuilder ();
        bool lFirst = true;
        foreach (ColumnParameterArgs lArgs in this) {
          // DB-generated columns and columns whose value is null are left out of the INSERT so the
          // database supplies their values; if every column is left out, the column and value
          // lists are empty.
          if (!lArgs.ColumnDescriptor.IsDbGenerated) {
            Object lPropertyValue = lArgs.ColumnValue;
            if (lPropertyValue != null) {
              if (!lFirst) {
                lColumns.Append (",");
                lParameters.Append (",");
              }
              lFirst = false;
              lColumns.Append (lArgs.ColumnName);
              lParameters.Append (lArgs.ParameterName);

              if (!lArgs.DbParameterAttached) {
                pInsertDbCommand.Parameters.Add (lArgs.DbParameter);
                lArgs.DbParameterAttached = true;
              }
            }
          }
        }

        pInsertDbCommand.CommandText = String.Format (pInsertCommandTemplate, TableName, lColumns.ToString (), lParameters.ToString ());
      }
      /// <summary>
      /// Prepares a DbCommand for performing an Update statement on a particular object.
      /// </summary>
      /// <param name="pUpdateDbCommand"></param>
      /// <param name="pUpdateCommandTemplate"></param>
      public void PrepareUpdateCommand (DbCommand pUpdateDbCommand, string pUpdateCommandTemplate) {
        StringBuilder lColumnSet = new StringBuilder ();
        bool lFirst = true;
        foreach (ColumnParameterArgs lArgs in this) {
          // UPDATE writes every non-generated column in the list, including null values as DBNull,
          // and also primary keys that are writable, setting them to their current values.
          if (!lArgs.ColumnDescriptor.IsDbGenerated) {
            if (!lFirst)
              lColumnSet.Append (",");
            lFirst = false;
            lColumnSet.Append (lArgs.ColumnName);
            lColumnSet.Append ("=");
            lColumnSet.Append (lArgs.ParameterName);

            if (!lArgs.DbParameterAttached) {
              pUpdateDbCommand.Parameters.Add (lArgs.DbParameter);
              lArgs.DbParameterAttached = true;
            }
          }
        }

        // The WHERE part is built after the SET loop so parameters already attached for the SET
        // reuse the same DbParameter; the DbParameterAttached check stops duplicate adds.
        pUpdateDbCommand.CommandText = String.Format (pUpdateCommandTemplate, TableName, lColumnSet.ToString (), CreateMatchToPrimaryKeys (pUpdateDbCommand));
      }

      public void PrepareDeleteCommand (DbCommand pDeleteDbCommand, string pDeleteCommandTemplate) {
        pDeleteDbCommand.CommandText = String.Format (pDeleteCommandTemplate, TableName, CreateMatchToPrimaryKeys (pDeleteDbCommand));
      }

      public string CreateMatchToPrimaryKeys (DbCommand pDbCommand) {
        StringBuilder lBuf = new StringBuilder ();
        bool lFirst = true;
        foreach (ColumnParameterArgs lPropertyColumn in this) {
          ColumnDescriptor lCAPI = lPropertyColumn.ColumnDescriptor;
          if (lCAPI.IsPrimaryKey) {
            // A null primary key would produce "=NULL" matching nothing, so it throws before the
            // command runs.
            if(lPropertyColumn.ColumnValue == null) {
              throw new ArgumentException ("A null value was found in the " + lPropertyColumn.ColumnDescriptor.PropertyInfo.Name + " property of the [" + Entity.GetType ().FullName + "] object. Null values are not allowed in primary keys. You may have forgotten to assign the property's value.");
            }
            if (!lFirst) {
              lBuf.Append (" AND ");
            }
            lFirst = false;
            lBuf.Append ("(");
            lBuf.Append (lPropertyColumn.ColumnName);
            lBuf.Append ("=");
            lBuf.Append (lPropertyColumn.ParameterName);
            lBuf.Append (")");
            if (!lPropertyColumn.DbParameterAttached) {
              pDbCommand.Parameters.Add (lPropertyColumn.DbParameter);
              lPropertyColumn.DbParameterAttached = true;
            }
          }
        }
        return lBuf.ToString ();
      }

      public delegate Boolean MatchColumnDescriptor (ColumnDescriptor pCAPI);
    } // ColumnParameters
    #endregion

    #region DbCommand execution

    protected virtual int ExecuteNonQuery (DbCommand pDbCommand) {
      if (pDbCommand is SqlCommand) {
        // A new connection is opened per command and closed by the using block when the method
        // returns.
        using (SqlConnection lConnection = new SqlConnection (ConnectionString)) {
          pDbCommand.Connection = lConnection;
          lConnection.Open ();
          return pDbCommand.ExecuteNonQuery ();
        }
      } else if (pDbCommand is OleDbCommand) {
        using (OleDbConnection lConnection = new OleDbConnection (ConnectionString)) {
          pDbCommand.Connection = lConnection;
          lConnection.Open ();
          return pDbCommand.ExecuteNonQuery ();
        }
      } else {
        throw new NotSupportedException ("The class " + pDbCommand.GetType ().FullName + " is not supported.");
      }
    }

    protected virtual DataTable ExecuteQuery (DbCommand pDbCommand) {
      if (pDbCommand is SqlCommand) {
        using (SqlConnection lConnection = new SqlConnection (ConnectionString)) {
          pDbCommand.Connection = lConnection;
          lConnection.Open ();
          // Fill runs while the connection is open; the DataTable stays usable after the
          // connection is disposed.
          SqlDataAdapter lAdapter = new SqlDataAdapter ((SqlCommand)pDbCommand);
          DataTable lDataTable = new DataTable (TableName);
          lAdapter.Fill (lDataTable);
          return lDataTable;
        }
      } else if (pDbCommand is OleDbCommand) {
        using (OleDbConnection lConnection = new OleDbConnection (ConnectionString)) {
          pDbCommand.Connection = lConnection;
          lConnection.Open ();
          OleDbDataAdapter lAdapter = new OleDbDataAdapter ((OleDbCommand)pDbCommand);
          DataTable lDataTable = new DataTable (TableName);
          lAdapter.Fill (lDataTable);
          return lDataTable;
        }
      } else {
        throw new NotSupportedException ("The class " + pDbCommand.GetType ().FullName + " is not supported.");
      }
    }
#endregion

    protected virtual DbCommand CreateCommandObject () {
      // Every command, and so every parameter type, follows DbConnectionType; changing it after
      // construction changes the provider for later commands.
      switch (DbConnectionType) {
        case DbConnectionType.Sql:
          return new SqlCommand ();
        case DbConnectionType.OleDb:
          return new OleDbCommand ();
        default:
          throw new NotSupportedException ("");
      }
    }

  }
}
