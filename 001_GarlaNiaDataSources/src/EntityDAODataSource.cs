using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Security.Permissions;
using System.Web;
using System.Web.DynamicData;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.Expressions;

namespace GarlaNia.DataSources
{
  /// <summary>
  /// DataSource control for an Entity class whose EntityDAO class does the Select, Insert, Update
  /// and Delete work. It owns a single EntityDAODataSourceView ("DefaultView") and drives it: the
  /// view is an ObjectDataSourceView whose owner, an ObjectDataSource, lives in this control's
  /// Controls; the view's types and parameters are prepared in OnInit (Initialize) and its where
  /// clause once the page has loaded (LateInitialize); the EntityDAO instances come from the view's
  /// CreateEntityDAO and go back through its ReleaseEntityDAO.
  /// </summary>
  [PersistChildren(false)]
  [ParseChildren(true)]
  [ToolboxBitmap(typeof(ObjectDataSource))]
  [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal), AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
  [Designer("GarlaNia.DataSources.Designer.EntityDAODataSourceDesigner, GarlaNia.DataSources.Designer, Version=0.0.2.0, Culture=neutral, PublicKeyToken=e17e5d6d5148a0a9")]
  [DefaultProperty("EntityTypeName")]
  public class EntityDAODataSource : DataSourceControl, IDynamicDataSource, IQueryableDataSource, ICloneable, INamingContainer
  {
    #region Fields

    private const string cDefaultViewName = "DefaultView";
    private const string cParametersEditor = "GarlaNia.DataSources.Designer.ParametersCollectionEditor, GarlaNia.DataSources.Designer, Version=0.0.2.0, Culture=neutral, PublicKeyToken=e17e5d6d5148a0a9";
    private EntityDAODataSourceView fView;
    private ICollection fViewNames;
    private EventHandler<DynamicValidatorEventArgs> fException;

    #endregion

    #region Entity and EntityDAO Properties

    /// <summary>
    /// The ID, also given to the ObjectDataSource that owns the view.
    /// </summary>
    public override string ID
    {
      get { return base.ID; }
      set
      {
        base.ID = value;
        if (fView != null) fView.UpdateOwnerID(this);
      }
    }

    /// <summary>
    /// The full name of the Entity class. An alternative to EntityType, used in markup.
    /// </summary>
    [Category("Entity Identity")]
    [Description("The full name of the Entity class. Its EntityDAOTypeAttribute names the EntityDAO class.")]
    [DefaultValue("")]
    public virtual string EntityTypeName
    {
      get { return GetView().DataObjectTypeName; }
      set { GetView().DataObjectTypeName = value; }
    }

    /// <summary>
    /// The Entity class. When not assigned, it is determined from the route, EntityTypeName or TableName.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual Type EntityType
    {
      get { return GetView().EntityType; }
      set { GetView().EntityType = value; }
    }

    /// <summary>
    /// The EntityDAO class, from the EntityDAOTypeAttribute on the Entity class unless assigned.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual Type EntityDAOType
    {
      get { return GetView().EntityDAOType; }
      set { GetView().EntityDAOType = value; }
    }

    /// <summary>
    /// The type of the DataContext.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Type DataContextType
    {
      get { return GetView().DataContextType; }
      set { GetView().DataContextType = value; }
    }

    /// <summary>
    /// The full name of the DataContext type. An alternative to DataContextType, used in markup.
    /// </summary>
    [Category("Entity Identity")]
    [Description("The full name of the DataContext class. When unassigned, it is found from the Entity class.")]
    [DefaultValue(null)]
    public virtual string DataContextTypeName
    {
      get { return GetView().DataContextTypeName; }
      set { GetView().DataContextTypeName = value; }
    }

    /// <summary>
    /// The name of the Table or View that contains the EntityType.
    /// </summary>
    [Category("Entity Identity")]
    [DefaultValue(null)]
    public virtual string TableName
    {
      get { return GetView().TableName; }
      set { GetView().TableName = value; }
    }

    /// <summary>
    /// When true, the EntityType comes from the active Dynamic Data route.
    /// </summary>
    [Category("Entity Identity")]
    [DefaultValue(false)]
    public bool EntityTypeFromRouting
    {
      get { return GetView().EntityTypeFromRouting; }
      set { GetView().EntityTypeFromRouting = value; }
    }

    /// <summary>
    /// The SelectMethod that takes a SelectArgs parameter, found by Initialize.
    /// </summary>
    internal MethodInfo SelectArgsMethodInfo
    {
      get { return GetView().SelectArgsMethodInfo; }
    }

    #endregion

    #region Method Properties

    /// <summary>
    /// The EntityDAO method that selects. When unassigned, EntityDAODataSourceDefaultsAttribute supplies it.
    /// </summary>
    [Category("Data")]
    [DefaultValue("")]
    public string SelectMethod
    {
      get { return GetView().SelectMethod; }
      set { GetView().SelectMethod = value; }
    }

    /// <summary>
    /// The parameters of the SelectMethod, matched by position.
    /// </summary>
    [Category("Data")]
    [DefaultValue(null), MergableProperty(false), PersistenceMode(PersistenceMode.InnerProperty)]
    [Editor(cParametersEditor, typeof(UITypeEditor))]
    public ParameterCollection SelectParameters
    {
      get { return GetView().SelectParameters; }
    }

    /// <summary>
    /// When true, the SelectParameters get their names and types from the SelectMethod.
    /// </summary>
    [Category("Data")]
    [DefaultValue(true)]
    public bool SmartSelectParameters
    {
      get { return GetView().SmartSelectParameters; }
      set { GetView().SmartSelectParameters = value; }
    }

    [Category("Data")]
    [DefaultValue("")]
    public string InsertMethod
    {
      get { return GetView().InsertMethod; }
      set { GetView().InsertMethod = value; }
    }

    [Category("Data")]
    [DefaultValue("")]
    public string UpdateMethod
    {
      get { return GetView().UpdateMethod; }
      set { GetView().UpdateMethod = value; }
    }

    [Category("Data")]
    [DefaultValue("")]
    public string DeleteMethod
    {
      get { return GetView().DeleteMethod; }
      set { GetView().DeleteMethod = value; }
    }

    /// <summary>
    /// When not assigned, true if InsertMethod is defined.
    /// </summary>
    [Category("Behavior")]
    public bool EnableInsert
    {
      get { return GetView().EnableInsert; }
      set { GetView().EnableInsert = value; }
    }

    /// <summary>
    /// When not assigned, true if UpdateMethod is defined.
    /// </summary>
    [Category("Behavior")]
    public bool EnableUpdate
    {
      get { return GetView().EnableUpdate; }
      set { GetView().EnableUpdate = value; }
    }

    /// <summary>
    /// When not assigned, true if DeleteMethod is defined.
    /// </summary>
    [Category("Behavior")]
    public bool EnableDelete
    {
      get { return GetView().EnableDelete; }
      set { GetView().EnableDelete = value; }
    }

    #endregion

    #region Filter Properties

    /// <summary>
    /// The where clause, with @name tokens for the WhereParameters.
    /// </summary>
    [Category("Data")]
    [DefaultValue("")]
    public string Where
    {
      get { return GetView().Where; }
      set { GetView().Where = value; }
    }

    /// <summary>
    /// Parameters used by the where clause.
    /// </summary>
    [Category("Data")]
    [DefaultValue(null), MergableProperty(false), PersistenceMode(PersistenceMode.InnerProperty)]
    [Editor(cParametersEditor, typeof(UITypeEditor))]
    public ParameterCollection WhereParameters
    {
      get { return GetView().WhereParameters; }
    }

    /// <summary>
    /// When true, the where clause is generated from the WhereParameters.
    /// </summary>
    [Category("Data")]
    [DefaultValue(false)]
    public bool AutoGenerateWhereClause
    {
      get { return GetView().AutoGenerateWhereClause; }
      set { GetView().AutoGenerateWhereClause = value; }
    }

    /// <summary>
    /// When true, route values that match Entity properties are added to the where clause.
    /// </summary>
    [Category("Data")]
    [DefaultValue(false)]
    public bool WhereParametersFromRouting
    {
      get { return GetView().WhereParametersFromRouting; }
      set { GetView().WhereParametersFromRouting = value; }
    }

    /// <summary>
    /// Filter expressions that the Select method applies to its query, defined in the markup.
    /// </summary>
    [Category("Data")]
    [DefaultValue(null), MergableProperty(false), PersistenceMode(PersistenceMode.InnerProperty)]
    public DataSourceExpressionCollection FilterExpressions
    {
      get
      {
        if (GetView().FilterExpressions == null) fView.FilterExpressions = new DataSourceExpressionCollection();
        return fView.FilterExpressions;
      }
    }

    [Browsable(false)]
    public bool HasFilterExpressions
    {
      get { return GetView().HasFilterExpressions; }
    }

    /// <summary>
    /// True when the where clause is used. See EntityDAODataSourceView.UsesWhereProperty.
    /// </summary>
    public bool UsesWhereProperty()
    {
      return GetView().UsesWhereProperty();
    }

    /// <summary>
    /// Replaces the WhereParameters that implement IWhereParametersProvider, such as
    /// SmartWhereParameter, by the parameters they provide. This is the work of Dynamic Data's
    /// DynamicDataExtensions.ExpandDynamicWhereParameters, which Mono leaves empty.
    /// </summary>
    public void ExpandDynamicWhereParameters()
    {
      Parameter[] lParameters = new Parameter[WhereParameters.Count];
      WhereParameters.CopyTo(lParameters, 0);
      WhereParameters.Clear();
      foreach (Parameter lParameter in lParameters)
      {
        IWhereParametersProvider lProvider = lParameter as IWhereParametersProvider;
        if (lProvider == null)
          WhereParameters.Add(lParameter);
        else
          foreach (Parameter lProvided in lProvider.GetWhereParameters(this))
            WhereParameters.Add(lProvided);
      }
    }

    #endregion

    #region Entity Cache Properties

    /// <summary>
    /// When true, will apply entity lookups to minimize object creation
    /// </summary>
    [Category("Behavior")]
    [DefaultValue(true)]
    public bool EnableEntityCache
    {
      get { return GetView().EnableEntityCache; }
      set { GetView().EnableEntityCache = value; }
    }

    /// <summary>
    /// The name that tells apart cached queries of the same Entity.
    /// </summary>
    [Category("Behavior")]
    [DefaultValue("")]
    public string EntityCacheName
    {
      get { return GetView().EntityCacheName; }
      set { GetView().EntityCacheName = value; }
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised before an Entity is inserted, updated or deleted.
    /// </summary>
    public event EventHandler<DataChangingEventArgs> DataChanging
    {
      add { GetView().DataChanging += value; }
      remove { GetView().DataChanging -= value; }
    }

    /// <summary>
    /// Raised after an Entity was inserted, updated or deleted, with the exception if one was thrown.
    /// </summary>
    public event EventHandler<DataChangedEventArgs> DataChanged
    {
      add { GetView().DataChanged += value; }
      remove { GetView().DataChanged -= value; }
    }

    #endregion

    #region Implement IDynamicDataSource

    Type IDynamicDataSource.ContextType
    {
      get { return DataContextType; }
      set { DataContextType = value; }
    }

    /// <summary>
    /// Dynamic Data's name for the table: TableName.
    /// </summary>
    string IDynamicDataSource.EntitySetName
    {
      get { return TableName; }
      set { TableName = value; }
    }

    /// <summary>
    /// Raised, for Dynamic Data's validators, when an insert, update or delete throws.
    /// </summary>
    event EventHandler<DynamicValidatorEventArgs> IDynamicDataSource.Exception
    {
      add { fException += value; }
      remove { fException -= value; }
    }

    private void RaiseException(object pSender, DataChangedEventArgs pArgs)
    {
      if (pArgs.Exception == null || fException == null) return;
      DynamicDataSourceOperation lOperation = pArgs.Operation == DataSourceOperation.Insert ? DynamicDataSourceOperation.Insert :
        (pArgs.Operation == DataSourceOperation.Delete ? DynamicDataSourceOperation.Delete : DynamicDataSourceOperation.Update);
      // The view reports the TargetInvocationException of the DAO call; the validators want its cause.
      fException(this, new DynamicValidatorEventArgs(pArgs.Exception.InnerException ?? pArgs.Exception, lOperation));
    }

    #endregion

    #region View Handling

    /// <summary>
    /// Returns the view, creating it on first use with the EntityDAO creation and release wired in.
    /// </summary>
    protected virtual EntityDAODataSourceView GetView()
    {
      if (fView == null)
      {
        fView = CreateView();
        fView.ObjectCreating += new ObjectDataSourceObjectEventHandler(fView.CreateEntityDAO);
        fView.ObjectDisposing += new ObjectDataSourceDisposingEventHandler(fView.ReleaseEntityDAO);
        fView.DataChanged += new EventHandler<DataChangedEventArgs>(RaiseException);
        if (!string.IsNullOrEmpty(ID)) fView.UpdateOwnerID(this);
        if (IsTrackingViewState) ((IStateManager)fView).TrackViewState();
      }
      return fView;
    }

    /// <summary>
    /// Creates the view. Its constructor adds the ObjectDataSource that owns it to Controls.
    /// </summary>
    protected virtual EntityDAODataSourceView CreateView()
    {
      return new EntityDAODataSourceView(this, cDefaultViewName, Context);
    }

    /// <summary>
    /// Only "DefaultView", compared without regard to case, or an empty name is accepted.
    /// </summary>
    protected override DataSourceView GetView(string pViewName)
    {
      if (pViewName != string.Empty && !string.Equals(pViewName, cDefaultViewName, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("Only allowed value for pViewName is \"" + cDefaultViewName + "\".", "viewName");
      return GetView();
    }

    protected override ICollection GetViewNames()
    {
      if (fViewNames == null) fViewNames = new string[] { cDefaultViewName };
      return fViewNames;
    }

    /// <summary>
    /// DataSourceControl's collection is empty and takes no controls, but the view's
    /// ObjectDataSource must be added here.
    /// </summary>
    protected override ControlCollection CreateControlCollection()
    {
      return new ControlCollection(this);
    }

    #endregion

    #region Life cycle

    /// <summary>
    /// Initializes the parameters that need it and the view, whose types and SelectParameters must
    /// be ready before the page loads. The where clause waits until the page has loaded.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      InitParameters(SelectParameters);
      InitParameters(WhereParameters);
      if (GetView().FilterExpressions != null)
        foreach (DataSourceExpression lExpression in fView.FilterExpressions)
          lExpression.SetContext(this, Context, this);
      fView.Initialize();
      if (Page != null) Page.LoadComplete += new EventHandler(LoadCompleteEventHandler);
    }

    private void InitParameters(ParameterCollection pParameters)
    {
      foreach (Parameter lParameter in pParameters)
      {
        IParameterNeedsInit lNeedsInit = lParameter as IParameterNeedsInit;
        if (lNeedsInit != null) lNeedsInit.OnInit(this);
      }
    }

    /// <summary>
    /// Once the page and its posted values are loaded: builds the where clause (LateInitialize),
    /// then lets changed parameter values tell the bound controls to select again.
    /// </summary>
    private void LoadCompleteEventHandler(object pSender, EventArgs pArgs)
    {
      fView.LateInitialize();
      SelectParameters.UpdateValues(Context, this);
      WhereParameters.UpdateValues(Context, this);
    }

    /// <summary>
    /// Releases the view's DataContext.
    /// </summary>
    public override void Dispose()
    {
      if (fView != null) fView.Dispose();
      base.Dispose();
    }

    #endregion

    #region View State

    protected override void LoadViewState(object pSavedState)
    {
      Triplet lState = pSavedState as Triplet;
      if (lState == null)
      {
        base.LoadViewState(pSavedState);
        return;
      }
      base.LoadViewState(lState.First);
      if (lState.Second != null) ((IStateManager)GetView()).LoadViewState(lState.Second);
      if (lState.Third != null) ((IStateManager)WhereParameters).LoadViewState(lState.Third);
    }

    protected override object SaveViewState()
    {
      object lBase = base.SaveViewState();
      object lView = fView == null ? null : ((IStateManager)fView).SaveViewState();
      object lWhere = fView == null ? null : ((IStateManager)fView.WhereParameters).SaveViewState();
      if (lBase == null && lView == null && lWhere == null) return null;
      return new Triplet(lBase, lView, lWhere);
    }

    protected override void TrackViewState()
    {
      base.TrackViewState();
      if (fView != null)
      {
        ((IStateManager)fView).TrackViewState();
        ((IStateManager)fView.WhereParameters).TrackViewState();
      }
    }

    #endregion

    #region ICloneable

    /// <summary>
    /// A new data source with the same settings and copies of the parameters, such as the designer's
    /// wizard edits.
    /// </summary>
    public virtual object Clone()
    {
      EntityDAODataSource lClone = (EntityDAODataSource)Activator.CreateInstance(GetType());
      lClone.ID = ID;
      EntityDAODataSourceView lView = GetView();
      EntityDAODataSourceView lCloneView = lClone.GetView();
      lCloneView.DataObjectTypeName = lView.DataObjectTypeName;
      lCloneView.TypeName = lView.TypeName;
      lCloneView.DataContextType = lView.DataContextType;
      lCloneView.DataContextTypeName = lView.DataContextTypeName;
      lCloneView.TableName = lView.TableName;
      lCloneView.EntityTypeFromRouting = lView.EntityTypeFromRouting;
      lCloneView.WhereParametersFromRouting = lView.WhereParametersFromRouting;
      lCloneView.SmartSelectParameters = lView.SmartSelectParameters;
      lCloneView.SelectMethod = lView.SelectMethod;
      lCloneView.InsertMethod = lView.InsertMethod;
      lCloneView.UpdateMethod = lView.UpdateMethod;
      lCloneView.DeleteMethod = lView.DeleteMethod;
      lCloneView.fEnableInsert = lView.fEnableInsert;
      lCloneView.fEnableUpdate = lView.fEnableUpdate;
      lCloneView.fEnableDelete = lView.fEnableDelete;
      lCloneView.Where = lView.Where;
      lCloneView.AutoGenerateWhereClause = lView.AutoGenerateWhereClause;
      lCloneView.EnableEntityCache = lView.EnableEntityCache;
      lCloneView.EntityCacheName = lView.EntityCacheName;
      foreach (Parameter lParameter in lView.SelectParameters)
        lCloneView.SelectParameters.Add((Parameter)((ICloneable)lParameter).Clone());
      foreach (Parameter lParameter in lView.WhereParameters)
        lCloneView.WhereParameters.Add((Parameter)((ICloneable)lParameter).Clone());
      return lClone;
    }

    #endregion
  }
}
