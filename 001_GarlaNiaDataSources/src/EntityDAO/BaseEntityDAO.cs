using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using System.Web;

using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.DynamicData;
using GarlaNia.DataSources.EntityCache;
using System.Data.Common;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace GarlaNia.DataSources.EntityDAO
{
	/// <summary>
	/// Base implementation for "Data Access Objects"
	/// </summary>
	/// <typeparam name="TEntity">Your Entity class</typeparam>
	/// <remarks>
	/// <para>This class exposes Select, Insert, Update and Delete functionality that is associated with the
	/// Entity class's ColumnAttribute's and TableAttribute. This serves as the abstraction to
	/// constructing the SQL itself.</para>
	/// </remarks>
	/// <seealso href="ASPNETEDF_DataAccessObjects.htm">About Data Access Objects</seealso>
	/// <seealso cref="BaseDAOStyleEntityDescriptor"/>
	/// <seealso cref="BaseEntityDescriptor"/>
	/// <example>
	/// <code title="BaseEntityDAO Example" lang="CS">
	/// [EntityDAODataSourceDefaults(SelectMethod="SelectAll")]
	/// public class ProductDAO:BaseEntityDAO&lt;Products&gt;
	/// {
	///  // right now, the base classes are adequate. 
	///     public ProductDAO(NorthwindDataContext pDataContext) : base(pDataContext) {
	///     }
	/// }
	/// </code>
	/// <code title="BaseEntityDAO Example in VB" lang="VB">
	///  &lt;EntityDAODataSourceDefaults(SelectMethod := "SelectAll")&gt; _
	/// Public Class ProductDAO
	/// 	Inherits BaseEntityDAO(Of Products)
	/// 	Public Sub New(ByVal pDataContext As NorthwindDataContext)
	/// 		' the base contructor passes the value to the DataContext property.
	/// 		MyBase.New(pDataContext)
	/// 	End Sub
	/// End Class
	/// </code>
	/// </example>
	[EntityDAODataSourceDefaultsAttribute(SelectMethod = null, UpdateMethod = null, InsertMethod = null, DeleteMethod = null )]
	public abstract class BaseEntityDAO<TEntity> : IDisposable
	  where TEntity : class, new()
	{
		private object fDataContext;

		private String fTableName;
		private BaseDAOStyleEntityDescriptor fEntityDescriptor;
		private ColumnDescriptor? fFirstPrimayKey; // cache

		private static bool fReportErrors = true;

		private string fDefaultSortExpression;
		private IEntityCache<TEntity> fEntityCache;
		private IEntityCache<TEntity> fNullEntityCache;

		private bool fSortByDisplayColumnAttribute = true;
		#region Abstract methods

		/// <summary>
		/// Builds the query object from the select arguments.
		/// </summary>
		/// <param name="pSelectArgs"></param>
		/// <returns>A query object that QueryAndConvertToEntities can execute</returns>
		protected abstract object PrepareQueryFromSelectArgs(SelectArgs pSelectArgs);
		/// <summary>
		/// Executes the query provided and returns the IEnumerable with the 
		/// what was queried.
		/// </summary>
		/// <param name="pQuery"></param>
		/// <param name="pSelectArgs"></param>
		/// <returns>An IEnumerable of your query's return value</returns>
		/// <remarks>
		/// <para>If the query didn't return entities, convert it to entities.
		/// When your data context knows the TotalRowCount, set it in pSelectArgs. 
		/// Otherwise ConvertDataToEntities counts the records.</para>
		/// </remarks>
		public abstract IEnumerable QueryAndConvertToEntities(object pQuery, SelectArgs pSelectArgs);
		/// <summary>
		/// Registers the query for cache key events so the entity cache can be invalidated
		/// when the data changes.
		/// </summary>
		/// <param name="pQuery"></param>
		/// <param name="pSelectArgs"></param>
		/// <seealso cref="BaseEntityCache"/>
		public abstract void RegisterForCacheKey(object pQuery, SelectArgs pSelectArgs) ;

		/// <summary>
		/// Execute the INSERT command query against the data source with the given entity.
		/// </summary>
		/// <param name="pEntity">
		/// The Entity instance containing the settings to be used for the INSERT command.
		/// </param>
		protected abstract void ExecuteInsertCommand(TEntity pEntity);
		/// <summary>
		/// Execute the UPDATE command query against the data source with the given entity.
		/// </summary>
		/// <param name="pEntity">
		/// The Entity instance containing the settings to be used for the UPDATE command.
		/// </param>
		protected abstract void ExecuteUpdateCommand(TEntity pEntity);
		/// <summary>
		/// Execute the DELETE command query against the data source for the given entity.
		/// </summary>
		/// <param name="pEntity">
		/// The Entity instance containing the settings to be used for the DELETE command.
		/// </param>
		protected abstract void ExecuteDeleteCommand(TEntity pEntity);
		#endregion

		/// <summary>
		/// Constructor, uses an instance of your DataContext.
		/// </summary>
		/// <param name="pDataContext">
		/// An instance of your DataContext.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when pDataContext is null.
		/// </exception>
		public BaseEntityDAO(object pDataContext) {
			// The instance is kept, so DataContext never calls the factory until Dispose clears
			// the field.
			if (pDataContext == null)
				throw new ArgumentNullException("pDataContext");
			this.fDataContext = pDataContext;
			// DataContextType must be set before PrepareTableName runs, because subclasses may
			// look at it while the descriptor is built.
			DataContextType = pDataContext.GetType();
			PrepareTableName();
		}
		/// <summary>
		/// Constructor, uses the Type of your DataContext.
		/// </summary>
		/// <param name="pDataContextType">
		/// The System.Type instance of your DataContext.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when pDataContext is null.
		/// </exception>
		public BaseEntityDAO(Type pDataContextType)
		{
			// With only a type, the context is created lazily through DataContextFactoryManager on
			// the first DataContext read.
			if (pDataContextType == null)
				throw new ArgumentNullException("pDataContextType");
			this.DataContextType = pDataContextType;
			PrepareTableName();
		}

		/// <summary>
		/// Analyzes the entity for a TableName value when presenting data
		/// </summary>
		/// <remarks>
		/// Saved into fTableName.
		/// </remarks>
		protected void PrepareTableName() {
			// A missing descriptor throws from GetEntityDescriptor before the table name check is
			// reached.
			TableName = GetEntityDescriptor().TableName;
			if (String.IsNullOrEmpty(TableName))
				throw new ArgumentException("Assign the TableNameAttribute to the class [" + GetType().FullName + "]. Its value should match the actual table name.");
		}

		/// <summary>
		/// Releases the references to the DataContext and the entity caches.
		/// </summary>
		public void Dispose() {
			// After Dispose, reading DataContext quietly builds a new context from DataContextType
			// instead of failing.
			fDataContext = null;
			fEntityCache = null;
			fNullEntityCache = null;
		}


		/// <summary>
		/// Provides a reference to the instance of your DataContext class.
		/// </summary>
		public object DataContext {
			get {
				// The created context is kept for the life of this DAO, so all its calls share one
				// context.
				if (fDataContext == null)
					fDataContext = DataContextFactoryManager.OnCreate(DataContextType);
				return fDataContext;
			}
			private set {
				fDataContext = value;
			}
		}


		/// <summary>
		/// The System.Type of the DataContext.
		/// </summary>
		/// <remarks>
		/// This is set by constructors.
		/// </remarks>
		public Type DataContextType { get; private set; }
		/// <summary>
		/// The name of the table. Set during construction
		/// </summary>
		public string TableName {
			get {
				return fTableName;
			}
			protected set {
				fTableName = value;
			}
		}

		/// <summary>
		/// Set this to false when you don't want to retrieve a default
		/// sort expression.
		/// </summary>
		/// <remarks>
		/// Some DAOs may not want this.
		/// </remarks>
		public bool SortByDisplayColumnAttribute
		{
			get
			{
				return fSortByDisplayColumnAttribute;
			}
			set
			{
				fSortByDisplayColumnAttribute = value;
			}
		}

		/// <summary>
		/// Enables Reporting of Errors when Validation errors
		/// occur in an Entity. When disabled, it is your responsibility to watch for those
		/// errors.
		/// </summary>
		public static bool ReportErrors
		{
			// Static and unsynchronized, so setting it affects every DAO of this entity type
			// across all requests.
			get { return fReportErrors; }
			set { fReportErrors = value; }
		}
	
		/// <summary>
		/// Retrieving the system type of Your entity class.
		/// </summary>
		public static Type GetEntityType() {
			return typeof(TEntity);
		}




		/// <summary>
		/// Create a new Instance of your Entity class.
		/// </summary>
		public virtual TEntity CreateEntity() {
			// Lets see if the DataContext understands our entity
			if (DataContext is IEntityFactoryDataContext) {
				// A null result from the factory context falls back to the parameterless
				// constructor guaranteed by the new() constraint.
				TEntity lEntity = (TEntity)(((IEntityFactoryDataContext)DataContext).CreateEntity(typeof(TEntity)));
				if (lEntity != null)
					return lEntity;
			}
			return Activator.CreateInstance<TEntity>();
		}

		/// <summary>
		/// Virtual Method that creates an EntityDescriptor for the entity class associated with this DAO
		/// </summary>
		public virtual BaseDAOStyleEntityDescriptor GetEntityDescriptor() {
			if (fEntityDescriptor == null) {
				// The descriptor comes from a shared per-type cache. A descriptor that is not
				// DAO-style yields null and throws below.
				fEntityDescriptor = EntityDescriptors.GetCachedEntityDescriptor(typeof(TEntity)) as BaseDAOStyleEntityDescriptor;
				if (fEntityDescriptor == null)
					throw new Exception("The class " + typeof(TEntity).FullName + " does not have an associated EntityDescriptor.");
			}
			return fEntityDescriptor;
		}

		/// <summary>
		/// Select the records associated with the select parameters at runtime.
		/// </summary>
		/// <param name="pSelectArgs"></param>
		/// <remarks>It supports sorting.</remarks>
		/// <seealso cref="SelectArgs"/>
		/// <seealso cref="WhereClause"/>
		/// <seealso href="GarlaNia_DataSources_EntityDAO_BaseEntityDAO_GarlaNia_DataSources_Attributes_EntityD.htm" >SelectArgs Attribute</seealso>
		/// <seealso href="ASPNETEDF_DataAccessObjects.htm">About Data Access Objects</seealso>
		[SelectArgsAttribute(WhereClause=true, FilterExpressions=true, SortExpression=true, Paging=true)]
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		[Description("Select records based on the WhereParameters and FilterExpressions. It supports sorting.")]
		public virtual IEnumerable<TEntity> Select(SelectArgs pSelectArgs) {
			return ExecuteSelectCommand(pSelectArgs);
		}

		/// <summary>
		/// Select all the records
		/// </summary>
		/// <param name="pSelectArgs"></param>
		/// <remarks>It supports sorting.</remarks>
		[SelectArgsAttribute(WhereClause=false, FilterExpressions=false, SortExpression=true, Paging=true)]
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		[Description("Select all records in the table. It supports sorting.")]
		public IEnumerable<TEntity> SelectAll(SelectArgs pSelectArgs) {
			// clear these
			pSelectArgs.WhereClause = null;
			// The caller's arguments are changed in place, so a reused SelectArgs loses its
			// filters after this call.
			pSelectArgs.FilterExpressions = null;
			return ExecuteSelectCommand(pSelectArgs);
		}

		/// <summary>
		/// Inserts a new record associated with the passed entity.
		/// </summary>
		/// <param name="pEntity">The entity that will contain the new record</param>
		[DataObjectMethod(DataObjectMethodType.Insert, true)]
		public virtual void Insert(TEntity pEntity) {
			// The cache is told only after the command succeeds, so a failed write leaves cached
			// results untouched.
			ExecuteInsertCommand(pEntity);
			// This uses the DAO's own default cache, not a cache set on SelectArgs, so per-query
			// caches are not cleared by writes.
			GetEntityCache().InsertedEntity(pEntity);
		}

		/// <summary>
		/// Updates the record associated with the passed entity.
		/// </summary>
		/// <param name="pEntity">The entity that contains the changed record</param>

		[DataObjectMethod(DataObjectMethodType.Update, true)]
		public virtual void Update(TEntity pEntity) {
			ExecuteUpdateCommand(pEntity);
			GetEntityCache().UpdatedEntity(pEntity);
		}

		/// <summary>
		/// Deletes the record from the table associated with the passed entity.
		/// </summary>
		/// <param name="pEntity">The entity that contains the changed record</param>
		[DataObjectMethod(DataObjectMethodType.Delete, true)]
		public virtual void Delete(TEntity pEntity) {
			ExecuteDeleteCommand(pEntity);
			GetEntityCache().DeletedEntity(pEntity);
		}


		/// <summary>
		/// Searches for the record whose primary key matches the value. Returns 0 or 1 matching records.
		/// </summary>
		/// <param name="pPrimaryKeyValueAsInt"></param>
		/// <param name="pSelectArgs"></param>
		/// <remarks>Supports Primary Keys of type Integer.</remarks>
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		[Description("Searches for the record whose primary key matches the value. Returns 0 or 1 matching records.  Supports Primary Keys of type Integer.")]
		[SelectArgsAttribute(WhereClause=false, FilterExpressions=false, SortExpression=false, Paging=false)]
		[SelectMethodParameter( ActualName="pPrimaryKeyValueAsInt", AliasNames="PrimaryKeyValue|Value") ]
		public IEnumerable<TEntity> SelectOne(int pPrimaryKeyValueAsInt, SelectArgs pSelectArgs)
		{
			return SelectOne((object)pPrimaryKeyValueAsInt, pSelectArgs);
		}

		/// <summary>
		/// Searches for the record whose primary key matches the value. Returns 0 or 1 matching records.
		/// </summary>
		/// <param name="pPrimaryKeyValueAsLong"></param>
		/// <param name="pSelectArgs"></param>
		/// <remarks>Supports Primary Keys of type Long Integer.</remarks>
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		[Description("Searches for the record whose primary key matches the value. Returns 0 or 1 matching records.  Supports Primary Keys of type 64-bit Integer.")]
		[SelectArgsAttribute(WhereClause=false, FilterExpressions=false, SortExpression=false, Paging=false)]
		[SelectMethodParameter( ActualName="pPrimaryKeyValueAsLong", AliasNames="PrimaryKeyValue|Value") ]
		public IEnumerable<TEntity> SelectOne(long pPrimaryKeyValueAsLong, SelectArgs pSelectArgs)
		{
			return SelectOne((object)pPrimaryKeyValueAsLong, pSelectArgs);
		}

		/// <summary>
		/// Searches for the record whose primary key matches the value. Returns 0 or 1 matching records.
		/// </summary>
		/// <param name="pPrimaryKeyValueAsString"></param>
		/// <param name="pSelectArgs"></param>
		/// <remarks>Supports Primary Keys of type String.</remarks>
		[DataObjectMethod(DataObjectMethodType.Select, false)]
		[Description("Searches for the record whose primary key matches the value. Returns 0 or 1 matching records.  Supports Primary Keys of type String.")]
		[SelectArgsAttribute(WhereClause=false, FilterExpressions=false, SortExpression=false, Paging=false)]
		[SelectMethodParameter( ActualName="pPrimaryKeyValueAsString", AliasNames="PrimaryKeyValue|Value") ]
		public IEnumerable<TEntity> SelectOne(string pPrimaryKeyValueAsString, SelectArgs pSelectArgs)
		{
			return SelectOne((object)pPrimaryKeyValueAsString, pSelectArgs);
		}

		/// <summary>
		/// Called by the type-specific SelectOne methods.
		/// </summary>
		/// <param name="pPrimaryKeyValue"></param>
		/// <param name="pSelectArgs"></param>
		protected virtual IEnumerable<TEntity> SelectOne(object pPrimaryKeyValue, SelectArgs pSelectArgs)
		{
			// Did we get a SelectArgs? If so, use it for paging or whatever else is provided. 
			if (pSelectArgs == null)
				pSelectArgs = new SelectArgs();
			// The key column is resolved once and cached on the DAO, so a descriptor change after
			// the first call is not seen.
			if (fFirstPrimayKey == null)
			{
				ColumnDescriptors lPrimaryKeys = GetEntityDescriptor().AllPrimaryKeys();
				// Composite keys fail here too, not only entities with no key, because exactly one
				// key column is required.
				if (lPrimaryKeys.Count != 1)
					throw new ArgumentException("No properties are marked as a primary key in the Entity class [" + GetEntityType().FullName + "].");
				fFirstPrimayKey = lPrimaryKeys[0];
			}
			// Default sorting is turned off because at most one row comes back and sorting would
			// only cost time.
			pSelectArgs.EnableDefaultSortExpression = false;
			pSelectArgs.SortExpression = String.Empty;

			// The where clause replaces any the caller passed. "@0" is the parameter name used for
			// the key value.
			pSelectArgs.WhereClause = new WhereClause((ColumnDescriptor)fFirstPrimayKey, pPrimaryKeyValue, "@0");
			return ExecuteSelectCommand(pSelectArgs);
		}

		/// <summary>
		/// Gets the first entity that matches the primary keys given.
		/// </summary>
		/// <param name="pPrimaryKeyValues"></param>
		/// <returns>Null if there isn't a case that matches, or the first case found</returns>
		/// <remarks>This uses Linq's FirstOrDefault.</remarks>
		public virtual TEntity GetOne(params object[] pPrimaryKeyValues)
		{
			ColumnDescriptors lPrimaryKeys = GetEntityDescriptor().AllPrimaryKeys();
			// Values are matched to key columns by position, so they must be in descriptor order.
			if (lPrimaryKeys.Count != pPrimaryKeyValues.Length)
				throw new ArgumentException("You passed " + pPrimaryKeyValues.Length + " parameters. The " + typeof(TEntity).FullName + " class requires " + lPrimaryKeys.Count + " parameters.");

			SelectArgs lSA = new SelectArgs(new WhereClause(lPrimaryKeys, pPrimaryKeyValues));
			// Single-row reads skip the entity cache, so the result always comes from the data
			// source.
			lSA.EnableEntityCache = false;
			IEnumerable lData = QueryAndConvertToEntities( PrepareQueryFromSelectArgs(lSA), lSA);
			IEnumerable<TEntity> lQuery = ConvertDataToEntities(lData, lSA);
			return lQuery.FirstOrDefault<TEntity>();
		}

		/// <summary>
		/// Given optional SelectArgs and prepared query instance, this queries the
		/// data source and converts it to the entities.
		/// </summary>
		/// <param name="pSelectArgs"></param>
		/// <remarks>
		/// This uses Entity Caching when defined in the SelectArgs.
		/// </remarks>
		public virtual IEnumerable<TEntity> ExecuteSelectCommand(SelectArgs pSelectArgs)
		{
			return ExecuteSelectCommand(PrepareQueryFromSelectArgs(pSelectArgs), pSelectArgs);
		}

		/// <summary>
		/// Given a prepared query and optional SelectArgs, this queries the db and
		/// converts it to entities.
		/// </summary>
		/// <param name="pQuery">A query object whose execution will produce the desired entities</param>
		/// <param name="pSelectArgs">Optional. Used for paging.</param>
		/// <remarks>
		/// <para>This uses Entity Caching when defined in the SelectArgs.
		/// </para>
		/// </remarks>
		public virtual IEnumerable<TEntity> ExecuteSelectCommand(object pQuery, SelectArgs pSelectArgs)
		{
			// create a default one.
			if (pSelectArgs == null)
			{
				// Callers without SelectArgs get no caching, so two such calls never share
				// results.
				pSelectArgs = new SelectArgs();
				// Since this isn't linked to a dynamic data control, this has no benefit.
				// However, its dangerious since the pQuery won't return the same results for
				// all queries with the optimistic transaction.
				pSelectArgs.EnableEntityCache = false;
			}
			IEnumerable<TEntity> lEntities = null;
			// Passing false means no cache is returned when caching is disabled, rather than the
			// null cache.
			IEntityCache<TEntity> lCache = GetEntityCache(pSelectArgs, false);
			if (lCache != null) {
				// The query is registered for change notice before the lookup, so even a cache hit
				// keeps the registration current.
				if (pSelectArgs.AutoRegisterCacheKey)
					RegisterForCacheKey(pQuery, pSelectArgs);
				lEntities = lCache.GetForSelect(pSelectArgs);
				// A null result means a cache miss. An empty list is a valid cached result and is
				// returned as is.
				if (lEntities != null)
					return lEntities;
			}

			IEnumerable lData = QueryAndConvertToEntities(pQuery, pSelectArgs);
			// Paging and counting run before storing, so the cache holds only the page, keyed by
			// the paging arguments.
			lEntities = ConvertDataToEntities(lData, pSelectArgs);
			if (lCache != null) {
				lCache.SetFromSelect(lEntities, pSelectArgs);
			}
			return lEntities;
		}

		/// <summary>
		/// Select based on the WhereClause.
		/// </summary>
		/// <param name="pWhereClause"></param>
		/// <remarks>
		/// This bypasses Entity Caching!
		/// </remarks>
		public virtual IEnumerable<TEntity> SelectUsingWhereClause(WhereClause pWhereClause) {
			// Since this doesn't provide SelectArgs, force an instance that can't use
			// the cache.
			SelectArgs lSA = new SelectArgs(pWhereClause);
			lSA.EnableEntityCache = false;
			IEnumerable lData = QueryAndConvertToEntities(PrepareQueryFromSelectArgs(lSA), lSA);
			return ConvertDataToEntities(lData, lSA);
		}

		/// <summary>
		/// Apply paging and defined filters to pData and return a clean List of the entities.
		/// </summary>
		/// <param name="pData"></param>
		/// <param name="pSelectArgs"></param>
		protected internal virtual IEnumerable<TEntity> ConvertDataToEntities(IEnumerable pData, SelectArgs pSelectArgs) {
			// Convert the queryable into a true IEnumerable
			List<TEntity> lList = new List<TEntity>();

			int lCounter = 0;
			int lStartRow = -1;
			int lMaximum = -1;
			if (pSelectArgs != null) {
				lStartRow = pSelectArgs.StartRowIndex;
				lMaximum = pSelectArgs.MaximumRows;
			}
			// With start row 20 and 10 rows, the end row is 29. Without paging the value is -2 and
			// is never used.
			int lEndRow = lStartRow + lMaximum - 1;
			// StartRowIndex -1 means no paging. A start of 0 still pages if MaximumRows is
			// positive.
			bool lPaging = (lStartRow > -1);
			// Only if we don't have a TotalRowCount set by the Data Context.
			bool lCounting = (pSelectArgs != null && (pSelectArgs.TotalRowCount == -1 || pSelectArgs.IncludeInQueryFunction != null));

			bool lAdd = true;
			// Each item is cast to TEntity, so a query that returns other types throws
			// InvalidCastException here.
			foreach (TEntity lData in pData) {
				// Do external test
				if (pSelectArgs != null && pSelectArgs.IncludeInQueryFunction != null && pSelectArgs.IncludeInQueryFunction(lData) == false)
					continue;
				// Rows before the start row are counted but not added. lAdd is reset on each pass
				// by the else branch below.
				if (lPaging) {
					if (lCounter < lStartRow)
						lAdd = false;
				}
				if (lAdd) {
					// Added to the list.
					lList.Add(lData);
				}
				lCounter++;
				// MaximumRows of 0 or less means there is no upper limit, so all rows from the
				// start row on are taken.
				if (lPaging && lMaximum > 0 && lCounter > lEndRow) {
					// while we are counting the results (for TotalRowCount), stop adding to the list
					lAdd = false;
					// but we don't want to test all this crap we don't need to. 
					if (lCounting)
						continue;
					break;
				} else {
					lAdd = true;
				}
			}
			if (lCounting) {
				// The count includes only rows that passed IncludeInQueryFunction, and it
				// overwrites a count set by the data context when a filter function is present.
				pSelectArgs.TotalRowCount = lCounter;
			}
			return lList;
		}

		#region GetDefaultSortExpression

		/// <summary>
		/// Retrieve the sort expression defined by the DisplayColumnAttribute attributes from the entity.
		/// </summary>
		/// <returns>The SortExpression value</returns>
		public string GetDefaultSortExpression() {
			if (SortByDisplayColumnAttribute == false)
				return string.Empty;
			// The default is computed once and cached. An empty string is also cached, since only
			// null triggers a lookup.
			if (fDefaultSortExpression == null) {
				fDefaultSortExpression = GetEntityDescriptor().DefaultSortExpression;
			}
			return fDefaultSortExpression;
		}

		/// <summary>
		/// If the SortExpression is empty AND the EnableDefaultSortExpression is true,
		/// it will replace that with what GetDefaultSortExpression returns.
		/// </summary>
		/// <param name="pSelectArgs"></param>
		protected virtual void PrepareSortExpression(SelectArgs pSelectArgs) {
			if (String.IsNullOrEmpty(pSelectArgs.SortExpression) && pSelectArgs.EnableDefaultSortExpression) {
				pSelectArgs.SortExpression = GetDefaultSortExpression();
			}
		}
		#endregion

		/// <summary>
		/// Copies the values of a changed entity to the original entity
		/// </summary>
		/// <param name="pOriginal">The original entity. It gets updated by the changes
		/// in pChangedEntity</param>
		/// <param name="pChangedEntity">The entity with side effects. It gets
		/// its values copied over to the original entity</param>
		/// <returns>Null if no validation errors occurs. Otherwise, a dictionary of
		/// column name keys and exception values. Exceptions are from trying to set a value.
		/// It won't include errors for read-only values.</returns>
		protected Dictionary<string, Exception> CopyEntity(TEntity pOriginal, TEntity pChangedEntity) {
			Dictionary<string, Exception> lResult = null;
			ColumnDescriptors lColumns = GetEntityDescriptor().Columns;
			object lValue;
			foreach (ColumnDescriptor lCol in lColumns)
			{
				// Generated and read-only columns are skipped rather than treated as errors, since
				// the data source owns those values.
				if (lCol.IsDbGenerated == false && lCol.IsReadOnly == false )
				{
					// readonly suggests to ignore the value, not treat it as an error.
					// Don't try to update them.
					// The DB handles this.
					// No Design-time validation, as that is done by the controls...
					lValue = lCol.GetValue(pChangedEntity);
					try
					{
						lCol.SetValue(pOriginal, lValue);
					}
					catch (Exception ex)
					{
						if (lResult == null)
							lResult = new Dictionary<string, Exception>(StringComparer.OrdinalIgnoreCase);
						// Reflection setters wrap errors in TargetInvocationException, so the
						// inner exception carries the real message.
						lResult[lCol.ColumnName] = ex.InnerException != null ? ex.InnerException : ex;
					}
				}
			}
			return lResult;
		}

		/// <summary>
		/// If the entity supports validations, perform that now.
		/// </summary>
		/// <param name="pEntity"></param>
		/// <param name="pAction"></param>
		protected virtual void ValidateEntity(TEntity pEntity, ChangeAction pAction) {
			if (pEntity is IValidateEntity) {
				IEnumerable<ValidationResult> lEntityErrors = null;
				try {
					lEntityErrors = ((IValidateEntity)pEntity).Validate(pAction);
				} catch (Exception ex) {
					// This always throws, so a Validate call that throws never reaches the results
					// check.
					ReportEntityValidationError(ex);
				}
				// Count() enumerates the results, so a lazy sequence from Validate is run here and
				// again when it is reported.
				if (lEntityErrors != null && lEntityErrors.Count() > 0) {
					ReportEntityValidationErrors(lEntityErrors);
				}
			}
		}

		/// <summary>
		/// Call when CopyEntity returns validation errors.
		/// </summary>
		/// <param name="pValidationErrors">
		/// Null if there are no validation errors. Otherwise, the dictionary contains the key/pair
		/// where the key is the column name and the value is the exception.
		/// </param>
		/// <remarks>
		/// This uses the first exception as the inner exception.
		/// </remarks>
		protected virtual void ReportFieldValidationErrors(Dictionary<string, Exception> pValidationErrors) {
			if (pValidationErrors != null) {
				// Only the first error is shown in detail, and dictionary order decides which one
				// that is.
				Exception lEx = pValidationErrors.Values.First();
				if (lEx.InnerException != null)
					lEx = lEx.InnerException;
				if (pValidationErrors.Count == 1)
					throw new ValidationException(String.Format(CultureInfo.InvariantCulture,
						"Validation error was found when updating the {2} property on the class {0}. The message is {1}",
						typeof(TEntity), lEx.Message, pValidationErrors.Keys.First()), lEx);
				else
					throw new ValidationException(String.Format(CultureInfo.InvariantCulture,
						"Several properties reported validation errors when updating the class {0}. The first error found is {1}",
						typeof(TEntity), lEx.Message), lEx);
			}
		}
		/// <summary>
		/// Called by ValidateEntity when the entity's Validate method threw an error.
		/// </summary>
		/// <param name="pValidationError"></param>
		/// <remarks>
		/// This uses pValidationError.InnerException if not null, else it uses pValidationError.
		/// </remarks>
		protected virtual void ReportEntityValidationError(Exception pValidationError) {
			Exception lError = pValidationError.InnerException ?? pValidationError;
			throw new ValidationException(String.Format(CultureInfo.InvariantCulture,
				"Validation error was found when updating the class {0}. The message is {1}", 
				typeof(TEntity).FullName, lError.Message), lError);
		}

		/// <summary>
		/// Called by ValidateEntity when the entity's Validate method returns validation errors.
		/// </summary>
		/// <param name="pValidationErrors"></param>
		protected virtual void ReportEntityValidationErrors(IEnumerable<ValidationResult> pValidationErrors) {
			throw new MultipleValidationException(pValidationErrors);
		}

		/// <summary>
		/// If DAO.ReportErrors = true, it reports the given exceptions as a trace message when
		/// it can or throws the exception.
		/// </summary>
		/// <param name="pException"></param>
		protected virtual void ReportException(Exception pException) {
				if (fReportErrors) {
					// With tracing on, the error is only written to the trace and execution
					// continues. With ReportErrors false it is ignored entirely.
					if (HttpContext.Current != null && HttpContext.Current.Trace.IsEnabled) {

						HttpContext.Current.Trace.Write(pException.Message);
					} else {
						// Without a trace-enabled web context, such as when the data source
						// control calls this method from a console application, throw it.
						throw pException;
					}
				}
		}
		#region Entity Caching

		/// <summary>
		/// Provide an Object CachePolicy by default, which supports absolute expiration and sliding expiration
		/// </summary>
		/// <remarks>
		/// Override this method to change it.
		/// </remarks>
		public virtual EntityCacheItemPolicy EntityCacheItemPolicy
		{
			get
			{
				return new EntityCacheItemPolicy();
			}
		}


		/// <summary>
		/// Determines which Entity Caching provider to use.
		/// </summary>
		/// <param name="pSelectArgs"></param>
		/// <param name="pRequireCache">When true, returns a cache-critical provider of NULL if its not 
		/// defined anywhere.
		/// </param>
		/// <returns>
		/// <para>When pRequireCache is true, this returns an entity cache provider that will not cache anything.</para>
		/// <para>Return null if your result doesn't require caching.</para>
		/// </returns>
		public virtual IEntityCache<TEntity> GetEntityCache(SelectArgs pSelectArgs, bool pRequireCache) {
			if (pSelectArgs != null && pSelectArgs.EnableEntityCache) {
				// A cache on SelectArgs wins over the DAO's own default cache.
				if (pSelectArgs.EntityCache != null)
					return (IEntityCache<TEntity>)pSelectArgs.EntityCache;
				return GetEntityCache();
			} else {
				if (pRequireCache) {
					// The null cache is kept once created, so every uncached request shares one
					// instance.
					if (fNullEntityCache == null)
						fNullEntityCache = CreateNullEntityCache();
					return fNullEntityCache;
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Retrieve the cache-sensitive entity cache provider.
		/// </summary>
		public IEntityCache<TEntity> GetEntityCache() {
			if (fEntityCache == null)
				fEntityCache = CreateDefaultEntityCache();
			return fEntityCache;
		}

		/// <summary>
		/// Create an entity cache instance, based on configuration.
		/// </summary>
		protected virtual IEntityCache<TEntity> CreateDefaultEntityCache() {
			return CreateSharedEntitiesCache();
		}



		/// <summary>
		/// gets an instance to any entity cache object via reflection
		/// </summary>
		/// <param name="pEntityCacheType"></param>
		protected virtual IEntityCache<TEntity> CreateEntityCache(Type pEntityCacheType) {
			// The cache type gets this DAO's runtime type as TEntityDAO, so it must be an open
			// generic with two type parameters.
			Type lCacheType = pEntityCacheType.MakeGenericType(typeof(TEntity), GetType());
			// The cache needs a public constructor that accepts this DAO's type. If there is none,
			// lCtorInfo is null and Invoke throws NullReferenceException.
			ConstructorInfo lCtorInfo = lCacheType.GetConstructor(new Type[] { GetType() });
			// lCtorInfo could return null since we are using reflection - although it would
			// have to be an internal error in this control to not have that defined!
			object lObj = lCtorInfo.Invoke(new object[] { this });
			return (IEntityCache<TEntity>)lObj;

		}
		/// <summary>
		/// Instantiate the entity cache as the NullEntityCache
		/// </summary>
		protected IEntityCache<TEntity> CreateNullEntityCache() {
			return CreateEntityCache(typeof(NullEntityCache<,>));
		}

		/// <summary>
		/// Instantiate the entity cache as the MemorySharedEntitiesCache
		/// </summary>
		protected IEntityCache<TEntity> CreateSharedEntitiesCache() {
			return CreateEntityCache(typeof(MemorySharedEntitiesCache<,>));
		}

		/// <summary>
		/// Instantiate the entity cache as the MemorySnapshotEntityCache
		/// </summary>
		protected IEntityCache<TEntity> CreateSnapshotEntityCache() {
			return CreateEntityCache(typeof(MemorySnapshotEntityCache<,>));
		}
		/// <summary>
		/// Adjust the EntityCache property of the given SelectArgs to 
		/// use a shared entities cache.
		/// </summary>
		/// <param name="pSelectArgs"></param>
		protected void UseSharedEntitiesCache( SelectArgs pSelectArgs )
		{
		 // A new cache instance is made on every call. The snapshot kind still shares entries,
		 // because they live in MemoryCache.Default.
		 pSelectArgs.EntityCache = CreateEntityCache( typeof( MemorySharedEntitiesCache<,> ) );

		}
		/// <summary>
		/// Adjust the EntityCache property of the given SelectArgs to 
		/// use a snapshot entity cache.
		/// </summary>
		/// <param name="pSelectArgs"></param>
		protected void UseSnapshotEntityCache( SelectArgs pSelectArgs )
		{
		 pSelectArgs.EntityCache = CreateEntityCache( typeof( MemorySnapshotEntityCache<,> ) );
		}

		#endregion

	}
}
