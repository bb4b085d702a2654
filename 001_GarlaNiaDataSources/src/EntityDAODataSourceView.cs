using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Compilation;
using System.Web.DynamicData;
using System.Web.Routing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.Expressions;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.DynamicData.Providers;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources
{
  public class EntityDAODataSourceView : ObjectDataSourceView, IDisposable
  {
    #region Fields

    protected EntityDAODataSource fOwner;
    private ObjectDataSource fObjectDataSource;
    protected HttpContext fContext;
    protected Type fEntityType;
    protected Type fEntityDAOType;
    protected bool fEntityTypeFromRouting;
    protected bool fWhereParametersFromRouting;
    private DataSourceExpressionCollection fFilterExpressions;
    protected internal bool? fEnableUpdate;
    protected internal bool? fEnableInsert;
    protected internal bool? fEnableDelete;
    private bool fSmartSelectParameters = true;
    private ParameterCollection fWhereParameters;
    private bool fAutoGenerateWhereClause;
    private bool fEnableEntityCache = true;
    private string fEntityCacheName = "";
    private object fDataContext;
    private string fWhere = "";
    private EventHandler<DataChangingEventArgs> fChanging;
    private EventHandler<DataChangedEventArgs> fChanged;
    private ParameterCollection fWhereParametersFromUrlRouting;
    internal SelectArgsPlaceHolderParameter fSelectArgsPlaceHolderParameter;
    private MethodInfo fSelectArgsMethodInfo;
    private bool fInBaseSelect;

    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pOwner"></param>
    /// <param name="pViewName"></param>
    /// <param name="pContext"></param>
    public EntityDAODataSourceView(EntityDAODataSource pOwner, string pViewName, HttpContext pContext)
      : base(MakeObjectDataSourceOwner(pOwner), pViewName, pContext)
    {
      fOwner = pOwner;
      // This OWNS the ObjectDataSource object that was added to the fOwner's controls.
      fObjectDataSource = pOwner.Controls[pOwner.Controls.Count - 1] as ObjectDataSource;
      fContext = pContext;
    }
    #endregion

    #region Properties
    /// <summary>
    /// The Entity Type. When not assigned, it is determined from the route,
    /// DataObjectTypeName or TableName.
    /// </summary>
    public virtual Type EntityType
    {
      get
      {
        // Resolution runs once. The result is also copied into DataObjectTypeName for the base
        // ObjectDataSourceView. A null result is not cached, so the lookup runs again on the next
        // read.
        if (fEntityType == null)
        {
          fEntityType = PrepareEntityType();
          if (fEntityType != null) DataObjectTypeName = fEntityType.FullName;
        }
        return fEntityType;
      }
      set
      {
        if (value == null) throw new ArgumentNullException("EntityType");
        DataObjectTypeName = value.FullName;
        fEntityType = value;
      }
    }

    /// <summary>
    /// The EntityDAO class that manages the Entity type used. 
    /// </summary>
    public virtual Type EntityDAOType
    {
      get
      {
        // Reading this triggers EntityType resolution. An entity type without
        // EntityDAOTypeAttribute throws from PrepareEntityDAOType rather than returning null.
        if (fEntityDAOType == null)
        {
          fEntityDAOType = PrepareEntityDAOType();
          if (fEntityDAOType != null) TypeName = fEntityDAOType.FullName;
        }
        return fEntityDAOType;
      }
      set
      {
        if (value == null) throw new ArgumentNullException("TypeName");
        TypeName = value.FullName;
        fEntityDAOType = value;
      }
    }

    /// <summary>
    /// When true, the GarlaNia.DataSources.EntityDAODataSource will detect from the
    /// active Route information what EntityType to work with. If EntityType is set,
    /// the route is not used.
    /// </summary>
    public bool EntityTypeFromRouting
    {
      get { return fEntityTypeFromRouting; }
      set { fEntityTypeFromRouting = value; }
    }

    /// <summary>
    /// When true, the GarlaNia.DataSources.EntityDAODataSource checks the URL Route
    /// for values that match the EntityType properties and uses them to add WHERE clauses 
    /// before query.
    /// </summary>
    public bool WhereParametersFromRouting
    {
      get { return fWhereParametersFromRouting; }
      set { fWhereParametersFromRouting = value; }
    }

    /// <summary>
    /// Controls the automatic assignment of properties in the SelectParameterCollection 
    /// </summary>
    public bool SmartSelectParameters
    {
      get { return fSmartSelectParameters; }
      set { fSmartSelectParameters = value; }
    }

    /// <summary>
    /// Filter Expression information, defined in the markup 
    /// </summary>
    public DataSourceExpressionCollection FilterExpressions
    {
      get { return fFilterExpressions; }
      set { fFilterExpressions = value; }
    }

    public bool HasFilterExpressions
    {
      get
      {
        return
          fFilterExpressions != null &&
          fFilterExpressions.Count > 0;
      }
    }

    /// <summary>
    /// When true, will apply entity lookups to minimize object creation
    /// </summary>
    public bool EnableEntityCache
    {
      get { return fEnableEntityCache; }
      set { fEnableEntityCache = value; }
    }

    /// <summary>
    /// When EnableEntityCache=True, these are the varations of entity information 
    /// used to form the cache ID.
    /// </summary>
    public string EntityCacheName
    {
      get { return fEntityCacheName; }
      set { fEntityCacheName = value; }
    }


    /// <summary>
    /// The type for the DataContext to use with this DataSource.
    /// </summary>
    public Type DataContextType { get; set; }

    /// <summary>
    /// The name of the DataContext type for this DataSource. This is an alternative
    /// for DataContextType, used in markup.
    /// </summary>
    public virtual string DataContextTypeName { get; set; }

    /// <summary>
    /// The name of the Table or View that contains the EntityType.
    /// 
    /// It is unnecessary to set this if you are using Dynamic Data Scaffolding pages and have
    /// a valid EntityType.
    /// </summary>
    public virtual string TableName { get; set; }

    /// <summary>
    /// When not assigned, true if UpdateMethod is defined.
    /// </summary>
    public bool EnableUpdate
    {
      get
      {
        if (fEnableUpdate.HasValue) return fEnableUpdate.Value;
        // An explicit value always wins. Otherwise support follows from having a method name, so
        // AutoAssignMethodProperties can turn these on.
        return !string.IsNullOrEmpty(UpdateMethod);
      }
      set { fEnableUpdate = value; }
    }

    /// <summary>
    /// When not assigned, true if InsertMethod is defined.
    /// </summary>
    public bool EnableInsert
    {
      get
      {
        if (fEnableInsert.HasValue) return fEnableInsert.Value;
        return !string.IsNullOrEmpty(InsertMethod);
      }
      set { fEnableInsert = value; }
    }

    /// <summary>
    /// When not assigned, true if DeleteMethod is defined.
    /// </summary>
    public bool EnableDelete
    {
      get
      {
        if (fEnableDelete.HasValue) return fEnableDelete.Value;
        return !string.IsNullOrEmpty(DeleteMethod);
      }
      set { fEnableDelete = value; }
    }

    /// <summary>
    /// The where clause.
    /// </summary>
    public virtual string Where
    {
      get { return fWhere; }
      set { fWhere = value; }
    }

    /// <summary>
    /// Parameters used by the where clause.
    /// </summary>
    public virtual ParameterCollection WhereParameters
    {
      get
      {
        if (fWhereParameters == null) fWhereParameters = new ParameterCollection();
        return fWhereParameters;
      }
    }

    /// <summary>
    /// When true, the where clause is generated from the WhereParameters.
    /// </summary>
    public bool AutoGenerateWhereClause
    {
      get { return fAutoGenerateWhereClause; }
      set { fAutoGenerateWhereClause = value; }
    }

    /// <summary>
    /// The DataContext object, created on first use.
    /// </summary>
    public object DataContext
    {
      get
      {
        // Created lazily, then held until Dispose hands it back to
        // DataContextFactoryManager.OnRelease. Entity DAOs and entities built by this view share
        // this one context.
        if (fDataContext == null) fDataContext = DataContextFactoryManager.OnCreate(DataContextType);
        return fDataContext;
      }
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised before the data is changed.
    /// </summary>
    public event EventHandler<DataChangingEventArgs> DataChanging
    {
      add { fChanging += value; }
      remove { fChanging -= value; }
    }

    /// <summary>
    /// Raised after the data was changed.
    /// </summary>
    public event EventHandler<DataChangedEventArgs> DataChanged
    {
      add { fChanged += value; }
      remove { fChanged -= value; }
    }

    /// <summary>
    /// Implemented to raise the DataChanging event.
    /// </summary>
    /// <param name="pArgs"></param>
    protected virtual void OnDataChanging(DataChangingEventArgs pArgs)
    {
      // The owner control, not this view, is passed as the sender.
      if (fChanging != null) fChanging(fOwner, pArgs);
    }


    /// <summary>
    /// Implemented to raise the DataChanged event.
    /// </summary>
    /// <param name="pArgs"></param>
    protected virtual void OnDataChanged(DataChangedEventArgs pArgs)
    {
      if (fChanged != null) fChanged(fOwner, pArgs);
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Creates the ObjectDataSource that will own it.
    /// </summary>
    /// <param name="pOwner"></param>
    /// <returns></returns>
    protected static ObjectDataSource MakeObjectDataSourceOwner(EntityDAODataSource pOwner)
    {
      ObjectDataSource lOwner = new ObjectDataSource();
      // We give it an ID based on the DataSource's ID. When the DataSource has no ID yet,
      // UpdateOwnerID() replaces it later.
      lOwner.ID = "_" + pOwner.ID;
      pOwner.Controls.Add(lOwner);
      return lOwner;
    }

    /// <summary>
    /// Copies the ID from the DataSource to the ObjectDataSource which
    /// is the Owner for our view, replacing the ID assigned when it was created.
    /// </summary>
    /// <param name="pOwner"></param>
    internal void UpdateOwnerID(EntityDAODataSource pOwner)
    {
      // After this call the inner control carries the same ID as the owner, not the "_" prefixed
      // one.
      fObjectDataSource.ID = pOwner.ID;
    }

    /// <summary>
    /// Call in Creating event to set some defaults. These must be ready
    /// for the WhereParameters declarations which come next in the markup.
    /// </summary>
    public virtual void Initialize()
    {
      // The order matters. Types must be resolved before routing values can be matched to entity
      // properties, and method names must be assigned before the select parameters are matched
      // against SelectMethod.
      ResolveTypes();
      DetectUrlRoutingParameters();
      AutoAssignMethodProperties();
      // Providers are expanded into their parameters before the smart matching, which needs the
      // final positional list.
      ExpandWhereParameters(this.SelectParameters, true);
      if (this.SmartSelectParameters)
      {
        AutoAssignSelectArgsPlaceHolderParameter();
        AutoAssignMissingParameterNameAndType();
      }
    }

    /// <summary>
    /// Call in the Initialized event, to finish early initialization that must wait 
    /// until after WhereParameters are defined in markup.
    /// </summary>
    public virtual void LateInitialize()
    {
      // Dynamic parameters are expanded first, then the where clause is built from
      // WhereParameters, then route filters are added. The route filters are ANDed onto whatever
      // clause already exists at that point.
      fOwner.ExpandDynamicWhereParameters();
      AutoGenerateWhereClauseFromParameters();
      AddUrlRoutingToWhereClause();
    }

    /// <summary>
    /// Confirms if the Where property is used. If an automated process wants
    /// to set the where clause, it can call this property to see if it is
    /// allowed to do so.
    /// </summary>
    /// <returns></returns>
    public virtual bool UsesWhereProperty()
    {
      // True when Where has text, when AutoGenerateWhereClause is on with at least one
      // WhereParameter, or when route values produced parameters. The middle term mirrors the
      // early-return test in AutoGenerateWhereClauseFromParameters().
      return ((string.IsNullOrEmpty(this.Where) == false) ||
        (this.AutoGenerateWhereClause == false || this.WhereParameters.Count == 0) == false ||
        fWhereParametersFromUrlRouting != null);
    }

    /// <summary>
    /// Resolves the EntityType, EntityDAOType, TableName and DataContextType.
    /// </summary>
    protected virtual void ResolveTypes()
    {
      Type lEntityType = EntityType;
      Type lEntityDAOType = EntityDAOType;
      if (lEntityType == null)
        throw new ArgumentException("Must specify a type in the " + fOwner.GetType().Name + ".EntityType property.");
      if (lEntityDAOType == null)
        throw new ArgumentException("The EntityType class " + EntityType.FullName + " must use the EntityDAOTypeAttribute to identify the associated EntityDAO type. Alternatively, use the POCODataSource.");

      // The TableName fallback order is: the Dynamic Data model table for this entity type, then
      // the entity descriptor's table name, then the class name. The last always yields a value.
      if (string.IsNullOrEmpty(TableName) && MetaModel.Default != null)
      {
        foreach (MetaTable lTable in MetaModel.Default.Tables)
        {
          if (lTable.EntityType == lEntityType)
          {
            TableName = lTable.Name;
            break;
          }
        }
      }
      if (string.IsNullOrEmpty(TableName))
        TableName = EntityDescriptors.GetCachedEntityDescriptor(lEntityType).TableName;
      if (string.IsNullOrEmpty(TableName))
        TableName = lEntityType.Name;
      PrepareContextType();
    }

    /// <summary>
    /// Determines the EntityType from the route, DataObjectTypeName or TableName.
    /// </summary>
    /// <returns></returns>
    protected virtual Type PrepareEntityType()
    {
      // A route failure is swallowed and resolution falls back to DataObjectTypeName, then
      // TableName. Null is returned only when all three give nothing, and ResolveTypes then
      // throws.
      if (EntityTypeFromRouting)
      {
        RouteData lRouteData = RouteTable.Routes.GetRouteData(new HttpContextWrapper(fContext));
        if (lRouteData != null)
        {
          DynamicDataRoute lRoute = lRouteData.Route as DynamicDataRoute;
          if (lRoute != null)
          {
            try
            {
              MetaTable lTable = lRoute.GetTableFromRouteData(lRouteData);
              // TableName set explicitly is kept even when the route names another table.
              if (string.IsNullOrEmpty(TableName)) TableName = lTable.Name;
              return lTable.EntityType;
            }
            catch (Exception)
            {
              // Fall back to the other sources.
            }
          }
        }
      }

      if (!string.IsNullOrEmpty(DataObjectTypeName))
      {
        // With throwOnError false, BuildManager returns null for an unknown name, so the clearer
        // message below is raised instead.
        Type lType = BuildManager.GetType(DataObjectTypeName, false);
        if (lType == null)
          throw new ArgumentException("Cannot identify the type [" + DataObjectTypeName + "] which is specified in the EntityTypeName property of the " + fOwner.GetType().Name + ". Check its spelling and confirm that it specifies the full namespace.");
        return lType;
      }

      MetaTable lMetaTable;
      if (!string.IsNullOrEmpty(TableName) && MetaModel.Default != null && MetaModel.Default.TryGetTable(TableName, out lMetaTable))
        return lMetaTable.EntityType;
      return null;
    }

    /// <summary>
    /// Gets the EntityDAO type from the EntityDAOTypeAttribute on the EntityType.
    /// </summary>
    /// <returns></returns>
    protected virtual Type PrepareEntityDAOType()
    {
      if (EntityType != null)
      {
        object[] lAttributes = Attribute.GetCustomAttributes(EntityType, typeof(EntityDAOTypeAttribute), true);
        // Only the first attribute found is used, including inherited ones.
        if (lAttributes.Length > 0)
          return ((EntityDAOTypeAttribute)lAttributes[0]).EntityDAOType;
        throw new Exception("The Entity class [" + EntityType.FullName + "] must use the EntityDAOTypeAttribute to specify the associated EntityDAO class.");
      }
      return null;
    }

    /// <summary>
    /// Determines the DataContextType.
    /// </summary>
    protected virtual void PrepareContextType()
    {
      if (DataContextType == null)
      {
        // Null means "discover it": ask the model provider, then fall back to the Dynamic Data
        // table. An empty string skips both, and is rejected at the end unless DataContextType was
        // set elsewhere.
        if (DataContextTypeName == null)
        {
          try
          {
            DataContextType = EntityDAOModelProvider.FindDataContext(EntityType, true);
          }
          catch (Exception e)
          {
            throw new Exception(e.Message + " Specify the DataContext type in either the ContextTypeName or DataContextType properties of the " + fOwner.GetType().Name + ".");
          }
          if (DataContextType != null)
          {
            DataContextTypeName = DataContextType.FullName;
          }
          else if (!string.IsNullOrEmpty(TableName))
          {
            // Without a registered MetaModel, the type stays unresolved and the error below says so.
            MetaTable lTable = MetaModel.Default != null ? MetaModel.Default.GetTable(TableName) : null;
            if (lTable != null) DataContextType = lTable.DataContextType;
          }
        }
        else if (DataContextTypeName != string.Empty)
        {
          Type lType = BuildManager.GetType(DataContextTypeName, false);
          if (lType == null)
            throw new ArgumentException("Cannot identify the type [" + DataContextTypeName + "] which is specified in the DataContextTypeName property of the " + fOwner.GetType().Name + ". Check its spelling and confirm that it specifies the full namespace.");
          DataContextType = lType;
        }
      }
      if (DataContextType == null)
        throw new Exception("The DataContext type could not be resolved. Specify the type in the EntityDAODataSource.DataContextType property.");
    }

    /// <summary>
    /// Assigns the Select, Update, Insert and Delete method names from the
    /// EntityDAODataSourceDefaultsAttribute on the EntityDAO type.
    /// </summary>
    protected internal virtual void AutoAssignMethodProperties()
    {
      object[] lAttributes = Attribute.GetCustomAttributes(EntityDAOType, typeof(EntityDAODataSourceDefaultsAttribute), true);
      if (lAttributes != null && lAttributes.Length > 0)
      {
        EntityDAODataSourceDefaultsAttribute lDefaults = (EntityDAODataSourceDefaultsAttribute)lAttributes[0];
        bool lIsBaseEntityDAO = ExtensionMethods.IsForGenericTypes(EntityDAOType, typeof(BaseEntityDAO<>));
        // In the defaults attribute, an empty string means "leave this method unset", and null
        // means "use the conventional name". For example, a null UpdateMethod on a
        // BaseEntityDAO<T> descendant gives "Update", while on any other DAO it gives "", which
        // leaves EnableUpdate false. Names already set in markup are never overwritten.
        if (string.IsNullOrEmpty(SelectMethod) && lDefaults.SelectMethod != string.Empty)
          SelectMethod = lDefaults.SelectMethod != null ? lDefaults.SelectMethod : (lIsBaseEntityDAO ? "Select" : "");
        if (string.IsNullOrEmpty(UpdateMethod) && lDefaults.UpdateMethod != string.Empty)
          UpdateMethod = lDefaults.UpdateMethod != null ? lDefaults.UpdateMethod : (lIsBaseEntityDAO ? "Update" : "");
        if (string.IsNullOrEmpty(InsertMethod) && lDefaults.InsertMethod != string.Empty)
          InsertMethod = lDefaults.InsertMethod != null ? lDefaults.InsertMethod : (lIsBaseEntityDAO ? "Insert" : "");
        if (string.IsNullOrEmpty(DeleteMethod) && lDefaults.DeleteMethod != string.Empty)
          DeleteMethod = lDefaults.DeleteMethod != null ? lDefaults.DeleteMethod : (lIsBaseEntityDAO ? "Delete" : "");
      }
    }

    /// <summary>
    /// Finds or adds the SelectArgsPlaceHolderParameter for a SelectMethod that
    /// takes a SelectArgs parameter.
    /// </summary>
    protected virtual void AutoAssignSelectArgsPlaceHolderParameter()
    {
      // Reset first, so a repeated Initialize does not keep a placeholder from an earlier pass.
      fSelectArgsPlaceHolderParameter = null;
      foreach (Parameter lParameter in SelectParameters)
      {
        if (lParameter is SelectArgsPlaceHolderParameter)
        {
          fSelectArgsPlaceHolderParameter = (SelectArgsPlaceHolderParameter)lParameter;
          break;
        }
      }

      MethodInfo[] lMethods = EntityDAOType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
      foreach (MethodInfo lMethod in lMethods)
      {
        // Only non-generic methods with the SelectMethod name (compared case-insensitively) that
        // return IEnumerable<T> are considered. The first such method that has a SelectArgs
        // parameter is used.
        if (string.Equals(SelectMethod, lMethod.Name, StringComparison.OrdinalIgnoreCase) &&
          !lMethod.IsGenericMethodDefinition &&
          lMethod.ReturnType != null &&
          ExtensionMethods.IsForGenericTypes(lMethod.ReturnType, typeof(IEnumerable<>)))
        {
          ParameterInfo[] lParameterInfos = lMethod.GetParameters();
          for (int lIndex = 0; lIndex < lParameterInfos.Length; lIndex++)
          {
            ParameterInfo lParameterInfo = lParameterInfos[lIndex];
            if (lParameterInfo.ParameterType == typeof(SelectArgs))
            {
              fSelectArgsMethodInfo = lMethod;
              if (fSelectArgsPlaceHolderParameter == null)
              {
                fSelectArgsPlaceHolderParameter = new SelectArgsPlaceHolderParameter();
                fSelectArgsPlaceHolderParameter.Name = lParameterInfo.Name;
                // The placeholder goes at the same position as the method's SelectArgs argument,
                // because PrepareParameters later matches by position. For example, SelectArgs as
                // the second argument with one existing parameter gives index 1, which is added at
                // the end.
                if (lIndex < SelectParameters.Count)
                  SelectParameters.Insert(lIndex, fSelectArgsPlaceHolderParameter);
                else
                  SelectParameters.Add(fSelectArgsPlaceHolderParameter);
              }
              else if (string.IsNullOrEmpty(fSelectArgsPlaceHolderParameter.Name))
              {
                fSelectArgsPlaceHolderParameter.Name = lParameterInfo.Name;
              }
              // A placeholder that already exists keeps its position. Only a blank name is filled
              // in.
              return;
            }
          }
        }
      }
      // Reached only when no SelectMethod overload takes SelectArgs. A placeholder declared in
      // markup therefore has nothing to feed.
      if (fSelectArgsPlaceHolderParameter != null)
        throw new ArgumentException("The SelectParameters property contains a SelectArgsPlaceHolderParameter. The SelectMethod [" + SelectMethod + "] does not have a parameter of type SelectArgs to support the SelectArgsPlaceHolderParameter.");
    }

    /// <summary>
    /// The SelectMethod that takes a SelectArgs parameter.
    /// </summary>
    internal MethodInfo SelectArgsMethodInfo
    {
      get { return fSelectArgsMethodInfo; }
    }

    /// <summary>
    /// Matches the SelectParameters to a SelectMethod and assigns their names and types.
    /// </summary>
    protected virtual void AutoAssignMissingParameterNameAndType()
    {
      // With no parameters, or with only the SelectArgs placeholder, there is nothing to match, so
      // names and types are left as they are.
      if (SelectParameters.Count == 0 || (SelectParameters.Count == 1 && fSelectArgsPlaceHolderParameter != null)) return;

      MethodInfo[] lMethods = EntityDAOType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
      string lSelectMethod = SelectMethod;
      List<MethodInfo> lCandidates = null;
      foreach (MethodInfo lMethod in lMethods)
      {
        if (string.Equals(lSelectMethod, lMethod.Name, StringComparison.OrdinalIgnoreCase) &&
          !lMethod.IsGenericMethodDefinition &&
          lMethod.ReturnType != null &&
          ExtensionMethods.IsForGenericTypes(lMethod.ReturnType, typeof(IEnumerable<>)))
        {
          // The first overload whose parameter list fits wins and stops the search. Overloads that
          // don't fit are kept only for the error message below.
          if (PrepareParameters(lMethod, SelectParameters)) return;
          if (lCandidates == null) lCandidates = new List<MethodInfo>();
          lCandidates.Add(lMethod);
        }
      }
      // No method of that name returns an IEnumerable<T>. This differs from "the method exists but
      // no parameter list fits", which is reported next.
      if (lCandidates == null)
        throw new Exception("The SelectMethod [" + SelectMethod + "] is not declared in the class " + DataObjectTypeName + ".");

      StringBuilder lMessage = new StringBuilder();
      lMessage.Append("The SelectParameters property does not have Parameters that match any of the available methods named [");
      lMessage.Append(lSelectMethod);
      lMessage.Append("] in the class [");
      lMessage.Append(DataObjectTypeName);
      if (lCandidates.Count == 1)
        lMessage.Append("]. Here is the parameter list for ");
      else
        lMessage.Append("]. The following parameter lists are available for ");
      lMessage.Append(lSelectMethod);
      lMessage.Append(": ");
      foreach (MethodInfo lMethod in lCandidates)
      {
        object[] lAttributes = Attribute.GetCustomAttributes(lMethod, typeof(SelectMethodParameterAttribute), true);
        lMessage.Append("(");
        bool lFirst = true;
        foreach (ParameterInfo lParameterInfo in lMethod.GetParameters())
        {
          if (!lFirst) lMessage.Append(", ");
          lFirst = false;
          lMessage.Append(SelectMethodParameterAttribute.GetBestFitName(lParameterInfo.Name, lAttributes));
          lMessage.Append(" [type: ");
          lMessage.Append(lParameterInfo.ParameterType.Name);
          lMessage.Append("]");
        }
        lMessage.Append("); ");
      }
      if (lCandidates.Count > 1)
        lMessage.Append(" ---- Where multiple methods have identically named parameter lists, use the Parameter.Type property to specify the desired method.");
      throw new Exception(lMessage.ToString());
    }

    /// <summary>
    /// When the parameters match the method's parameters, assigns their names and types
    /// and returns true.
    /// </summary>
    /// <param name="pMethodInfo"></param>
    /// <param name="pParameters"></param>
    /// <returns></returns>
    public bool PrepareParameters(MethodInfo pMethodInfo, ParameterCollection pParameters)
    {
      int lCount = pParameters.Count;
      ParameterInfo[] lParameterInfos = pMethodInfo.GetParameters();
      // The match is by position, so the counts must be equal. For example, two SelectParameters
      // never match a three-argument overload, even if the first two line up.
      if (lParameterInfos.Length != lCount) return false;

      object[] lAttributes = Attribute.GetCustomAttributes(pMethodInfo, typeof(SelectMethodParameterAttribute), true);
      // The first loop only checks the parameters and writes nothing. Names and types are assigned
      // only after every parameter has matched, so an overload that fails partway leaves the
      // collection unchanged for the next candidate.
      TypeCode[] lTypeCodes = new TypeCode[pParameters.Count];
      for (int lIndex = 0; lIndex < lTypeCodes.Length; lIndex++)
        lTypeCodes[lIndex] = TypeCode.Empty;

      for (int lIndex = 0; lIndex < pParameters.Count; lIndex++)
      {
        Parameter lParameter = pParameters[lIndex];
        lTypeCodes[lIndex] = Type.GetTypeCode(lParameterInfos[lIndex].ParameterType);
        TypeCode lTypeCode = lParameter.Type;
        // An explicit Type wins. Otherwise a DbType other than Object is converted. If both are
        // unset the parameter accepts any method type.
        if (lTypeCode == TypeCode.Empty && lParameter.DbType != DbType.Object)
          lTypeCode = Parameter.ConvertDbTypeToTypeCode(pParameters[lIndex].DbType);
        if (lTypeCode != TypeCode.Empty && lTypeCode != lTypeCodes[lIndex]) return false;

        string lMethodParameterName = lParameterInfos[lIndex].Name;
        string lName = lParameter.Name;
        // A blank name matches any method parameter. A different name still matches when the
        // method's SelectMethodParameterAttribute lists it as an alias.
        if (!string.IsNullOrEmpty(lName) && !lParameter.Name.Equals(lMethodParameterName, StringComparison.InvariantCulture))
        {
          SelectMethodParameterAttribute lAttribute = SelectMethodParameterAttribute.FindInList(lMethodParameterName, lAttributes);
          if (lAttribute == null || !lAttribute.ContainsAliasName(lName)) return false;
        }
      }

      for (int lIndex = 0; lIndex < pParameters.Count; lIndex++)
      {
        Parameter lParameter = pParameters[lIndex];
        // Renaming to the method's own parameter name lets ObjectDataSource bind by name, even
        // when the markup used an alias or left the name blank.
        lParameter.Name = lParameterInfos[lIndex].Name;
        lParameter.Type = lTypeCodes[lIndex];
      }
      return true;
    }

    /// <summary>
    /// Replaces parameters that implement IWhereParametersProvider by the parameters they provide.
    /// </summary>
    /// <param name="pParameters"></param>
    /// <param name="pUseSmartParameterNames"></param>
    protected void ExpandWhereParameters(ParameterCollection pParameters, bool pUseSmartParameterNames)
    {
      bool lHasProvider = false;
      foreach (Parameter lParameter in pParameters)
      {
        if (lParameter is IWhereParametersProvider)
        {
          lHasProvider = true;
          break;
        }
      }
      if (!lHasProvider) return;

      // The snapshot lets the collection be cleared and refilled in the original order. A
      // provider's parameters take its place, and providers nested inside providers are expanded
      // recursively.
      Parameter[] lParameters = new Parameter[pParameters.Count];
      pParameters.CopyTo(lParameters, 0);
      pParameters.Clear();
      foreach (Parameter lParameter in lParameters)
      {
        ExpandParameter(lParameter, pParameters, pUseSmartParameterNames);
      }
    }

    private void ExpandParameter(Parameter pParameter, ParameterCollection pAddToParameters, bool pUseSmartParameterNames)
    {
      IWhereParametersProvider lProvider = pParameter as IWhereParametersProvider;
      if (lProvider == null)
      {
        // With smart names, plain parameters lose their names so
        // AutoAssignMissingParameterNameAndType takes the names from the SelectMethod's signature.
        if (pUseSmartParameterNames) pParameter.Name = string.Empty;
        pAddToParameters.Add(pParameter);
        return;
      }
      IEnumerable<Parameter> lParameters = lProvider.GetWhereParameters(fOwner);
      foreach (Parameter lParameter in lParameters)
      {
        ExpandParameter(lParameter, pAddToParameters, pUseSmartParameterNames);
      }
    }

    #endregion

    #region Overridden AutoGenerateWhereClauseFromParameters
    /// <summary>
    /// Generates the where clause from the WhereParameters when AutoGenerateWhereClause is true.
    /// </summary>
    public virtual void AutoGenerateWhereClauseFromParameters()
    {
      if (this.AutoGenerateWhereClause == false || this.WhereParameters.Count == 0) return;
      AutoGenerateWhereClauseFromParameters(this.WhereParameters);
    }

    #endregion

    #region Where Clause detection of UrlRouting parameter names

    /// <summary>
    /// Analyzes the Routing values and stores a ParameterCollection for later use as 
    /// part of the WHERE clause. This way users can request pages that automatically 
    /// filter records.
    /// </summary>
    protected void DetectUrlRoutingParameters()
    {
      if (this.WhereParametersFromRouting == false) return;
      RouteData lRouteData = RouteTable.Routes.GetRouteData(new HttpContextWrapper(fContext));
      // Route values that are null, or keyed "table" or "action", are ignored. So are keys that
      // don't name an entity property. If nothing is left, no filter is stored and
      // UsesWhereProperty() is unaffected.
      if (lRouteData == null || lRouteData.Values.Count <= 2) return;
      BaseEntityDescriptor lDescriptor = EntityDescriptors.GetCachedEntityDescriptor(this.EntityType);
      ParameterCollection lWhereParameters = new ParameterCollection();
      foreach (var lRouteValue in lRouteData.Values)
      {
        if (lRouteValue.Key == "table") continue;
        if (lRouteValue.Key == "action") continue;
        if (lRouteValue.Value == null) continue;
        ColumnDescriptor? lColumn = lDescriptor.FindByPropertyName(lRouteValue.Key);
        if (lColumn.HasValue)
        {
          Parameter lParameter = new Parameter(lRouteValue.Key);
          lParameter.DbType = lColumn.Value.GetActualDbType();
          // The route value is kept as a string default. The DbType taken from the column lets the
          // Parameter convert it when values are read.
          lParameter.DefaultValue = lRouteValue.Value.ToString();
          lWhereParameters.Add(lParameter);
        }
      }
      if (lWhereParameters.Count > 0)
      {
        fWhereParametersFromUrlRouting = lWhereParameters;
      }
    }

    /// <summary>
    /// Adds the Routing values to the Where statement and to the list of Parameters.
    /// </summary>
    protected virtual void AddUrlRoutingToWhereClause()
    {
      if (fWhereParametersFromUrlRouting == null) return;
      // The where clause is built before the parameters are added to WhereParameters. The routing
      // parameters are then evaluated as a separate collection rather than alongside the markup
      // parameters.
      if (fWhereParametersFromUrlRouting.Count > 0)
      {
        AutoGenerateWhereClauseFromParameters(fWhereParametersFromUrlRouting);
      }
      foreach (Parameter lParameter in fWhereParametersFromUrlRouting)
      {
        this.WhereParameters.Add(lParameter);
      }
    }
    #endregion

    #region Overridden AutoGenerateWhereClauseFromParameters
    /// <summary>
    /// Adds a "name = @name" clause to Where for each parameter that has a value
    /// and is not already used in Where.
    /// </summary>
    /// <param name="pWhereParameters"></param>
    protected virtual void AutoGenerateWhereClauseFromParameters(ParameterCollection pWhereParameters)
    {
      string lWhere = this.Where;
      // Values are evaluated now, in the current request context. A parameter whose value is null
      // or empty adds no clause, so a blank filter selects everything rather than matching empty.
      IOrderedDictionary lValues = pWhereParameters.GetValues(fContext, fOwner);
      List<Parameter> lAddParameters = new List<Parameter>();
      // Prepare the where criteria. Prepare a list of those that need to be added.
      foreach (Parameter lParameter in pWhereParameters)
      {
        // The parameter name is the same name used in the property that the 
        // Parameter defines, so the rest of the method is safe.
        if (string.IsNullOrEmpty(lParameter.Name)) continue;
        object lValue =
          lValues[lParameter.Name];
        if (lValue != null && string.IsNullOrEmpty(lValue.ToString()) == false)
        {
          string lKey = lParameter.Name;
          // The "@name" form is compared against the existing text, so a parameter already
          // referenced in Where is not added a second time.
          if (lKey.StartsWith("@") == false) lKey = "@" + lKey;
          // The where clause already has the parameter if it contains the parameter name.
          if (lWhere.Contains(lKey) == false) lAddParameters.Add(lParameter);
        }
      }
      if (lAddParameters.Count == 0) return;

      // Worked example: Where "Active = 1" with CategoryID = 5 becomes "(Active = 1) AND
      // (CategoryID = @CategoryID)". With an empty Where it becomes just "CategoryID =
      // @CategoryID".
      StringBuilder lBuilder = new StringBuilder();
      if (String.IsNullOrEmpty(lWhere) == false)
      {
        lBuilder.Append("(");
        lBuilder.Append(lWhere);
        lBuilder.Append(") AND (");
      }

      bool lFirst = true;
      foreach (Parameter lParameter in lAddParameters)
      {
        if (lFirst == false) lBuilder.Append(" AND ");
        lFirst = false;

        // We use the parameter name as both the column name and the parameter name. 
        lBuilder.Append(lParameter.Name);
        lBuilder.Append(" = @");
        lBuilder.Append(lParameter.Name);
      }

      if (String.IsNullOrEmpty(lWhere) == false) lBuilder.Append(")");

      this.Where = lBuilder.ToString();
    }

    #endregion

    #region public NotifyDataChanged method

    /// <summary>
    /// Allows the Entity Data Access Object code to notify us when data has changed.
    /// </summary>
    public void OnDataChanged()
    {
      // Lets DAO code force bound controls to rebind after changes made outside this view.
      this.OnDataSourceViewChanged(EventArgs.Empty);
    }
    #endregion

    #region ADO.NET Inherited Methods

    /// <summary>
    /// Overrides the ObjectDataSourceView's ExecuteSelect method.
    /// 
    /// Why we change this method:
    /// 
    /// We need access to the selectArgs variable that gets passed to the
    /// Select method.
    /// </summary>
    /// <param name="pArguments"></param>
    /// <returns></returns>
    protected override IEnumerable ExecuteSelect(DataSourceSelectArguments pArguments)
    {
      // SelectArgs is built from the incoming arguments before they are cleared below. It
      // therefore still holds the page, sort and count request made by the bound control.
      var lDataSourceSelectArgs = CreateSelectArgs(this.fOwner, pArguments);
      PrepareSelectArgs(this.fOwner, lDataSourceSelectArgs);
      lDataSourceSelectArgs.ValidateSelectArgs(this.fOwner);

      if (fSelectArgsPlaceHolderParameter != null)
      {
        // Provide the SelectArgs object to the placeholder so
        // it can pass on the values to the method.
        fSelectArgsPlaceHolderParameter.AssignSelectArgs(lDataSourceSelectArgs);
      }

      // The base view must not sort or page; the DAO's SelectArgs, or ApplyPaging, does that
      // instead. Leaving these set would make the base class apply paging a second time.
      pArguments.SortExpression = string.Empty;
      // The user might define paging at the DataSourceView level,
      // but we clear the pArguments in favor of delegating the job to the DAO.
      pArguments.MaximumRows = -1;
      pArguments.StartRowIndex = -1;
      pArguments.RetrieveTotalRowCount = false;

      // Mono's ObjectDataSourceView.ExecuteSelect adds the paging parameters when CanPage is true
      // (.NET reads EnablePaging), so CanPage reads false during that call.
      fInBaseSelect = true;
      IEnumerable lResults;
      try { lResults = base.ExecuteSelect(pArguments); } finally { fInBaseSelect = false; }
      // When the Select method doesn't take a SelectArgs parameter,
      // it cannot have paged the results, so we apply paging here.
      if (fSelectArgsPlaceHolderParameter == null)
      {
        // Only when the DAO had no SelectArgs to page with. ApplyPaging is a no-op unless
        // SelectArgs reports HasPaging.
        lResults = ApplyPaging(lResults, lDataSourceSelectArgs);
      }

      // DataSourceView's ExecuteSelect which is our calling method
      // would raise an exception if StartRowIndex is non -1 and
      // RetreiveTotalCount is True. Waiting until assigning the 
      // TotalCount ensures this doesn't happen. Mono's GridView reads the count only when
      // RetrieveTotalRowCount is still set, so the request is given back.
      pArguments.RetrieveTotalRowCount = lDataSourceSelectArgs.RetrieveTotalRowCount;
      if (lDataSourceSelectArgs.TotalRowCount > -1)
      {
        pArguments.TotalRowCount = lDataSourceSelectArgs.TotalRowCount;
      }
      else if (lResults is IList)
      {
        // This is a fallback for DAOs that don't report a count. It counts only what was returned,
        // so after paging it gives the page size.
        pArguments.TotalRowCount = ((IList)lResults).Count;
      }

      return lResults;
    }


    /// <summary>
    /// Create and initialize a SelectArgs object to represent the
    /// select call.
    /// </summary>
    /// <param name="pOwner"></param>
    /// <param name="pArguments"></param>
    /// <returns></returns>
    protected virtual SelectArgs CreateSelectArgs(EntityDAODataSource pOwner, DataSourceSelectArguments pArguments)
    {
      return new SelectArgs(pOwner, pArguments);
    }

    /// <summary>
    /// Prepare the settings on the SelectArgs structure based on the DataSource
    /// parameters.
    /// </summary>
    /// <param name="pOwner"></param>
    /// <param name="pSelectArgs"></param>
    protected virtual void PrepareSelectArgs(EntityDAODataSource pOwner, SelectArgs pSelectArgs)
    {
      pSelectArgs.EnableEntityCache = pOwner.EnableEntityCache;
      pSelectArgs.EntityCacheName = pOwner.EntityCacheName;
    }


    /// <summary>
    /// When the SelectArgs has paging, passes the original list to the entity DAO's
    /// ConvertDataToEntities method and returns its result.
    /// </summary>
    /// <param name="pOriginalList"></param>
    /// <param name="pArgs"></param>
    /// <returns></returns>
    protected virtual IEnumerable ApplyPaging(
      IEnumerable pOriginalList,
      SelectArgs pArgs)
    {
      if (!pArgs.HasPaging) return pOriginalList;

      // Instantiates the entity DAO so we have access to it.
      ObjectDataSourceEventArgs lCreateArgs = new ObjectDataSourceEventArgs(null);
      // A separate DAO instance is created and released just for the conversion. The finally block
      // releases it even when the method is missing or throws.
      CreateEntityDAO(this.fOwner, lCreateArgs);
      object lOwner = lCreateArgs.ObjectInstance;

      try
      {
        // ConvertDataToEntities must be a non-public instance method of the DAO's class. If none
        // exists, lMethodInfo is null and Invoke throws.
        MethodInfo lMethodInfo = lOwner.GetType().GetMethod(
          "ConvertDataToEntities", BindingFlags.Instance | BindingFlags.NonPublic);
        return (IEnumerable)lMethodInfo.Invoke(lOwner, new object[] { pOriginalList, pArgs });
      }
      finally
      {
        // Releases the entity DAO
        ObjectDataSourceDisposingEventArgs lDisposeArgs = new ObjectDataSourceDisposingEventArgs(lOwner);
        ReleaseEntityDAO(this.fOwner, lDisposeArgs);
      }
    }

    /// <summary>
    /// Initialize the entity DAO
    /// </summary>
    /// <param name="pSender"></param>
    /// <param name="pArgs"></param>
    public virtual void CreateEntityDAO(object pSender, ObjectDataSourceEventArgs pArgs)
    {
      object lEntityDAO = null;
      object lContext = this.DataContext;
      if (lContext is IEntityFactoryDataContext)
      {
        // The context may supply the DAO. A null return falls back to constructing it with the
        // context as the single constructor argument.
        lEntityDAO = ((IEntityFactoryDataContext)lContext).CreateEntityDAO(this.EntityDAOType);
      }

      // We have to use the class to construct it. 
      if (lEntityDAO == null)
      {
        try
        {
          lEntityDAO = Activator.CreateInstance(this.EntityDAOType, lContext);
        }
        catch (Exception e)
        {
          throw new Exception("The class [" + EntityDAOType.FullName + "] must either have a constructor that takes a single parameter for the DataContext object or your DataContext class [" + lContext.GetType().FullName + "] must use the CreateEntityDAO method to create it.", e);
        }
      }
      pArgs.ObjectInstance = lEntityDAO;
    }

    /// <summary>
    /// Release or Dispose of the entity DAO
    /// </summary>
    /// <param name="pSender"></param>
    /// <param name="pArgs"></param>
    public virtual void ReleaseEntityDAO(object pSender, ObjectDataSourceDisposingEventArgs pArgs)
    {
      // A handler may set Cancel to keep the instance. When the context handles release, its
      // return value becomes Cancel. Otherwise an IDisposable DAO is disposed.
      if (pArgs.ObjectInstance == null || pArgs.Cancel == true) return;
      if (this.DataContext is IEntityFactoryDataContext &&
        ((IEntityFactoryDataContext)this.DataContext).HandlesReleaseEntityDAO())
      {
        pArgs.Cancel = ((IEntityFactoryDataContext)this.DataContext).ReleaseEntityDAO(pArgs.ObjectInstance);
      }
      else
      {
        IDisposable lDispose = pArgs.ObjectInstance as IDisposable;
        if (lDispose != null) lDispose.Dispose();
      }
    }

    /// <summary>
    /// True, except within the base class's ExecuteSelect.
    /// </summary>
    public override bool CanPage { get { return !fInBaseSelect; } }

    /// <summary>
    /// Implemented so we can release objects we created.
    /// </summary>
    public void Dispose()
    {
      // After this the view holds no owner, context or inner control, so it must not be used
      // again.
      if (fDataContext != null) DataContextFactoryManager.OnRelease(fDataContext);
      fDataContext = null;
      fOwner = null;
      fObjectDataSource = null;
      fContext = null;
    }

    #endregion

    #region Overridden methods for insert, update, delete
    /// <summary>
    /// Overrides the ExecuteInsert method.
    /// </summary>
    /// <param name="pValues"></param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException">When inserting is not supported.</exception>
    protected override int ExecuteInsert(IDictionary pValues)
    {
      if (!CanInsert) throw new NotSupportedException("Cannot Insert. The InsertMethod name has not been defined.");
      // An empty dictionary is rejected because it would build an entity with only default
      // property values.
      if (pValues == null || pValues.Count == 0) throw new InvalidOperationException("Must have at least 1 value to insert");
      return ExecuteDataChange(pValues, DataSourceOperation.Insert, this.InsertMethod);
    }

    /// <summary>
    /// Overrides the ExecuteUpdate method.
    /// </summary>
    /// <param name="pValues"></param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException">When updating is not supported.</exception>
    protected override int ExecuteUpdate(IDictionary pKeys, IDictionary pValues, IDictionary pOldValues)
    {
      if (!CanUpdate) throw new NotSupportedException("Cannot Update. The UpdateMethod name has not been defined.");
      // The dictionaries are merged case-insensitively, and later sources overwrite earlier ones:
      // old values, then keys, then new values. For example, old Name "A" and new Name "B" leave
      // "B".
      IDictionary lValues = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
      MergeValueDictionaries(pOldValues, lValues);
      MergeValueDictionaries(pKeys, lValues);
      MergeValueDictionaries(pValues, lValues);

      // Only a rules attribute declared on the DAO type switches to the two-entity
      // Update(original, changed) call. The original entity is built from old values overlaid by
      // keys.
      UpdateMethodRulesAttribute lRules = Attribute.GetCustomAttribute(EntityDAOType, typeof(UpdateMethodRulesAttribute)) as UpdateMethodRulesAttribute;
      if (lRules != null)
      {
        IDictionary lOriginalValues = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
        MergeValueDictionaries(pOldValues, lOriginalValues);
        MergeValueDictionaries(pKeys, lOriginalValues);

        return ExecuteTwoEntityUpdate(lOriginalValues, lValues, lRules.OriginalFirst);
      }
      else
      {
        return this.ExecuteDataChange(lValues, DataSourceOperation.Update, this.UpdateMethod);
      }
    }

    /// <summary>
    /// Overrides the ExecuteDelete method.
    /// </summary>
    /// <param name="pValues"></param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException">When deleting is not supported.</exception>
    protected override int ExecuteDelete(IDictionary pKeys, IDictionary pOldValues)
    {
      if (!CanDelete) throw new NotSupportedException("Cannot Delete. The DeleteMethod name has not been defined.");
      IDictionary lValues = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
      // For deletes, old values overwrite keys that have the same name.
      MergeValueDictionaries(pKeys, lValues);
      MergeValueDictionaries(pOldValues, lValues);
      return ExecuteDataChange(lValues, DataSourceOperation.Delete, this.DeleteMethod);
    }


    /// <summary>
    /// This is the heart of the Insert, Update and Delete methods. The only difference between these
    /// methods is the method name value.
    /// </summary>
    /// <param name="pValues"></param>
    /// <param name="pOperation"></param>
    /// <param name="pActionMethod"></param>
    /// <returns></returns>
    protected virtual int ExecuteDataChange(IDictionary pValues, DataSourceOperation pOperation, string pActionMethod)
    {

      // Instantiates the entity DAO so we have access to it.
      ObjectDataSourceEventArgs lCreateArgs = new ObjectDataSourceEventArgs(null);
      CreateEntityDAO(this.fOwner, lCreateArgs);
      object lOwner = lCreateArgs.ObjectInstance;

      try
      {
        // Get the entity ready in the same manner as the insert.
        object lEntity = BuildEntityObject(pValues);

        // Support multiple methods - we check the EntityDAOType to find an exact match on the Entity Type.
        var lMethodInfo = lOwner.GetType().GetMethod(pActionMethod, BindingFlags.Instance | BindingFlags.Public, null, new Type[] { this.EntityType }, null);
        if (lMethodInfo == null) throw new NotImplementedException("The class [" + this.EntityDAOType.FullName + "] does not have a public method called [" + pActionMethod + "] that takes one parameter of type [" + this.EntityType.FullName + "].");

        DataChangingEventArgs lChangingArgs = new DataChangingEventArgs(lEntity, pOperation);
        this.OnDataChanging(lChangingArgs);
        // A cancelled change invokes nothing, raises neither DataChanged nor the view-changed
        // event, and reports 0 rows.
        if (lChangingArgs.Cancel) return 0;

        EntityMethodDetails lEntityMethodDetails = new EntityMethodDetails(lEntity, lOwner, pOperation, lMethodInfo);
        EntityMethodResult lResult = InvokeMethod(lEntityMethodDetails);
        // Raised only after InvokeMethod returns. When an unhandled exception is rethrown, the
        // view-changed notification is skipped.
        this.OnDataSourceViewChanged(EventArgs.Empty);
        return lResult.AffectedRows;
      }
      finally
      {
        ObjectDataSourceDisposingEventArgs lDisposeArgs = new ObjectDataSourceDisposingEventArgs(lOwner);
        ReleaseEntityDAO(this.fOwner, lDisposeArgs);
      }
    }

    /// <summary>
    /// Similar to ExecuteDataChange(), this executes an update with two entities.
    /// </summary>
    /// <param name="pOriginalValues"></param>
    /// <param name="pChangedValues"></param>
    /// <param name="pOriginalFirst"></param>
    /// <returns></returns>
    protected virtual int ExecuteTwoEntityUpdate(IDictionary pOriginalValues, IDictionary pChangedValues, bool pOriginalFirst)
    {

      // Instantiates the entity DAO so we have access to it.
      ObjectDataSourceEventArgs lCreateArgs = new ObjectDataSourceEventArgs(null);
      CreateEntityDAO(this.fOwner, lCreateArgs);
      object lOwner = lCreateArgs.ObjectInstance;

      try
      {
        // Get the entity ready in the same manner as the insert and update.
        object lOriginalEntity = BuildEntityObject(pOriginalValues);
        object lChangedEntity = BuildEntityObject(pChangedValues);

        // Find the Update method that takes two entities
        var lMethodInfo = lOwner.GetType().GetMethod(this.UpdateMethod, BindingFlags.Instance | BindingFlags.Public, null, new Type[] { this.EntityType, this.EntityType }, null);
        if (lMethodInfo == null) throw new NotImplementedException("The class [" + this.EntityDAOType.FullName + "] does not have a public method called [" + this.UpdateMethod + "] that takes two parameters of type [" + this.EntityType.FullName + "].");

        // The Changing event receives only the changed entity, not the original.
        DataChangingEventArgs lChangingArgs = new DataChangingEventArgs(lChangedEntity, DataSourceOperation.Update);
        this.OnDataChanging(lChangingArgs);
        if (lChangingArgs.Cancel) return 0;

        TwoEntityUpdateMethodDetails lEntityMethodDetails = new TwoEntityUpdateMethodDetails(lChangedEntity, lOriginalEntity, pOriginalFirst, 
          lOwner, DataSourceOperation.Update, lMethodInfo);
        EntityMethodResult lResult = InvokeMethod(lEntityMethodDetails);
        this.OnDataSourceViewChanged(EventArgs.Empty);
        return lResult.AffectedRows;
      }
      finally
      {
        ObjectDataSourceDisposingEventArgs lDisposeArgs = new ObjectDataSourceDisposingEventArgs(lOwner);

        ReleaseEntityDAO(this.fOwner, lDisposeArgs);
      }
    }


    /// <summary>
    /// Creates a new entity object and assigns the parameter values to its properties.
    /// </summary>
    /// <param name="pValues"></param>
    /// <returns></returns>
    protected virtual object BuildEntityObject(IDictionary pValues)
    {
      object lEntity = null;
      if (this.DataContext is IEntityFactoryDataContext)
      {
        lEntity = ((IEntityFactoryDataContext)this.DataContext).CreateEntity(this.EntityType);
      }

      // Otherwise create it ourselves
      if (lEntity == null) lEntity = Activator.CreateInstance(this.EntityType);

      // Property names are matched case-sensitively here, even though the merged dictionaries were
      // case-insensitive. Every key must name a writable public property, or the whole change
      // throws before any DAO method runs.
      List<PropertyInfo> lProperties = this.EntityType.GetProperties().ToList();

      // Fill in all the properties of the new entity.
      foreach (DictionaryEntry lEntry in pValues)
      {
        string lPropertyName = lEntry.Key == null ? string.Empty : lEntry.Key.ToString();

        // We need to ensure that the property name exists.
        PropertyInfo lPropertyInfo = lProperties.Find(vP => vP.Name == lPropertyName);
        if (lPropertyInfo == null) throw new InvalidOperationException("Attempting to assign a value to the property [" + lPropertyName + "] in the class [" + this.EntityType.FullName + "]. That property does not exist.");
        if (lPropertyInfo.CanWrite == false) throw new InvalidOperationException("Attempting to assign a value to the property [" + lPropertyName + "] in the class [" + this.EntityType.FullName + "]. That property is read-only.");

        Misc.ApplyValueToPropertyInfo(lEntity, lPropertyInfo, lEntry.Value);
      }
      return lEntity;
    }

    /// <summary>
    /// Copies from one dictionary to another
    /// </summary>
    /// <param name="pSourceValues"></param>
    /// <param name="pDestinationValues"></param>
    protected virtual void MergeValueDictionaries(IDictionary pSourceValues, IDictionary pDestinationValues)
    {
      if (pSourceValues != null)
      {
        foreach (DictionaryEntry lEntry in pSourceValues)
        {
          // Keys are cast to string, so a non-string key throws InvalidCastException.
          pDestinationValues[(string)lEntry.Key] = lEntry.Value;
        }
      }
    }

    /// <summary>
    /// Call a method with the entity object as a parameter. Reports 1 affected row
    /// when the method succeeds and 0 when it fails. Ensures the DataChanged event
    /// fires even if there is an exception.
    /// </summary>
    /// <param name="pEntityMethodDetails"></param>
    /// <returns>The results of the method and the number of rows affected.</returns>
    protected virtual EntityMethodResult InvokeMethod(EntityMethodDetails pEntityMethodDetails)
    {
      object lResult = null;
      Exception lException = null;

      // The two-entity subclass returns both entities in the order OriginalFirst specifies.
      object[] lParameters = pEntityMethodDetails.GetMethodParameterValues(); 

      try
      {
        lResult = pEntityMethodDetails.MethodInfo.Invoke(pEntityMethodDetails.EntityDAO, lParameters);
      }
      catch (Exception e)
      {
        // MethodInfo.Invoke wraps the method's own exception in a TargetInvocationException. That
        // wrapper is what handlers see and what is rethrown.
        lException = e;
      }
      finally
      {
        DataChangedEventArgs lChangedArgs = new DataChangedEventArgs(pEntityMethodDetails.Entity, pEntityMethodDetails.Operation, lException);
        OnDataChanged(lChangedArgs);
        // DataChanged always fires, with the exception if there was one. A handler can set
        // ExceptionHandled to suppress it, in which case the result reports 0 affected rows and a
        // null return value.
        if (lException != null && lChangedArgs.ExceptionHandled == false)
        {
          throw lException;
        }
      }

      // The row count is 1 or 0 from success alone. The DAO's return value is not used as a count.
      return new EntityMethodResult(lResult, lException == null ? 1 : 0);
    }
    #endregion

    #region Support classes

    /// <summary>
    /// Prepares and executes our EntityDAO methods. Holds the 
    /// various help methods that allow us to reduce redundant code.
    /// 
    /// Look for contained subclasses for specialized needs
    /// </summary>
    protected class EntityMethodDetails
    {
      /// <summary>
      /// The entity object to insert, update or delete
      /// </summary>
      public object Entity { get; private set; }

      /// <summary>
      /// The EntityDAO object that owns the method.
      /// </summary>
      public object EntityDAO { get; private set; }

      /// <summary>
      /// The effective operation for insert, update, delete
      /// </summary>
      public DataSourceOperation Operation { get; private set; }

      /// <summary>
      /// The method info for the method to call.
      /// </summary>
      public MethodInfo MethodInfo { get; private set; }

      /// <summary>
      /// Holds one DAO call: the entity passed in, the DAO instance, the operation reported to the
      /// events, and the method to invoke.
      /// </summary>
      public EntityMethodDetails(object pEntity, object pEntityDAO, DataSourceOperation pOperation, MethodInfo pMethodInfo)
      {
        this.Entity = pEntity;
        this.EntityDAO = pEntityDAO;
        this.Operation = pOperation;
        this.MethodInfo = pMethodInfo;
      }

      /// <summary>
      /// Returns an array of object that should passed to MethodInfo.Invoke.
      /// </summary>
      /// <returns></returns>
      public virtual object[] GetMethodParameterValues()
      {
        return new object[] { Entity };
      }
    }

    /// <summary>
    /// EntityMethodDetails that handles updates that provide the original values followed by the
    /// changed values.
    /// </summary>
    protected class TwoEntityUpdateMethodDetails : EntityMethodDetails
    {
      /// <summary>
      /// An entity object that contains the original values before the edit.
      /// </summary>
      public object OriginalEntity { get; private set; }

      /// <summary>
      /// When true, the parameters to the EntityDAO should be passed in the order
      /// of Original and then Entity. When false, pass Entity and then Original.
      /// </summary>
      public bool OriginalFirst { get; private set; }

      public TwoEntityUpdateMethodDetails(object pEntity, object pOriginalEntity, bool pOriginalFirst, 
        object pEntityDAO, DataSourceOperation pOperation, MethodInfo pMethodInfo)
        : base(pEntity, pEntityDAO, pOperation, pMethodInfo)
      {

        this.OriginalEntity = pOriginalEntity;
        this.OriginalFirst = pOriginalFirst;
      }

      /// <summary>
      /// Returns the parameters in the order specified in the OriginalFirst Property.
      /// </summary>
      /// <returns></returns>
      public override object[] GetMethodParameterValues()
      {
        // The order must match the DAO method's signature, because both parameters have the same
        // type and can't be told apart by reflection.
        return OriginalFirst ? new object[] { OriginalEntity, Entity } : new object[] { Entity, OriginalEntity };
      }
    }

    /// <summary>
    /// The result of InvokeMethod: the method's return value and the affected row count.
    /// </summary>
    protected class EntityMethodResult
    {
      internal object ReturnValue;
      internal int AffectedRows;

      public EntityMethodResult(object pReturnValue, int pAffectedRows)
      {
        this.ReturnValue = pReturnValue;
        this.AffectedRows = pAffectedRows;
      }
    }
    #endregion
  }
}
