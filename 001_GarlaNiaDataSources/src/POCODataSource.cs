using System;
using System.Web.UI;
using System.Web.DynamicData;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Web;
using System.Web.UI.WebControls;

using System.Linq.Expressions;
using System.Linq;

using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.DynamicData;
using GarlaNia.DataSources.DynamicData.Providers;


namespace GarlaNia.DataSources {
   /// <summary>
   /// DataSource control able to use POCO entity classes with Dynamic Data. 
   /// </summary>
   [PersistChildren(false)]
   [ParseChildren(true)]
   [ToolboxBitmap(typeof(ObjectDataSource))]
   [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal), AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
   [Designer("GarlaNia.DataSources.Designer.POCODataSourceDesigner, GarlaNia.DataSources.Designer, Version=0.0.2.0, Culture=neutral, PublicKeyToken=e17e5d6d5148a0a9")]
   [DefaultProperty("POCOTypeName")]
   [DefaultEvent("CreatePOCOInstance")]
   public class POCODataSource : DataSourceControl, IDynamicDataSource, IDataSource {
      #region Constructors
      /// <summary>
      /// Default Constructor
      /// </summary>
      public POCODataSource () {
      }
      /// <summary>
      /// Constructor accepting POCO Type
      /// </summary>
      /// <param name="pPOCOType"></param>
      public POCODataSource(Type pPOCOType) {
         // Setting POCOType creates the view, because every property forwards to GetView.
         this.POCOType = pPOCOType;
      }

      #endregion

      #region Properties

      /// <summary>
      /// POCO TYPE NAME
      /// ======================
      /// </summary>
      /// <remarks>
      /// The DataSource uses Reflection to find the POCO Type from the provided
      /// POCOTypeName.
      /// </remarks>
      /// 
      [Category("Entity Identity")]
      [Description("Provides the name of a type that represents the POCO class. If you are working programmatically, its better to use the POCOType property.")]
      [TypeConverter("GarlaNia.DataSources.Designer.POCOTypeNameTypeConverter, GarlaNia.DataSources.Designer, Version=0.0.2.0, Culture=neutral, PublicKeyToken=e17e5d6d5148a0a9")]
      [DefaultValue("")]
      public virtual string POCOTypeName {
         get {
            // Both the getter and the setter create the view on first use, so reading a property
            // is enough to build it.
            return this.GetView().POCOTypeName;
         }
         set {
            this.GetView().POCOTypeName = value;
         }
      }

      /// <summary>
      /// POCO TYPE
      /// =======================
      /// </summary>
      /// 
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public virtual Type POCOType {
         get {
            return this.GetView().POCOType;
         }
         set {
            this.GetView().POCOType = value;
         }
      }
      /// <summary>
      /// POCO Instance
      /// ==============
      /// </summary>
      /// <remarks>
      /// This is used to get the POCO type so Dynamic Data can
      /// generate data fields and validators.
      /// </remarks>
      /// 
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
      public object POCOInstance {
         get {
            return this.GetView().POCOInstance;
         }
      }

      /// <summary>
      /// Create POCO Instance
      /// =======================
      /// </summary>
      /// <remarks>
      /// Users of this control can create a POCO instance via
      /// delegate from this label. This is necessary for types
      /// that are loaded into the app domain but are not loaded
      /// in an assembly that was referenced by the web app. 
      /// 
      /// A POCO type can be passed as a parameter directly to 
      /// this constructor without the need to use the delegate.
      /// </remarks>
      /// 
       [Description("Provides a factory to retrieve an Instance of the desired type. If unassigned, always assign the POCOType or POCOTypeName property and it will be created with its parameterless constructor.")]
      public event EventHandler<CreatePOCOInstanceEventArgs> CreatePOCOInstance {
         // Handlers are stored on the view, so they follow the same lazy creation.
         add { GetView().CreatePOCOInstance += value; }
         remove { GetView().CreatePOCOInstance -= value; }
      }
      #endregion

      #region Implement IDynamicDataSource

      /// <summary>
      /// Indicates if the Dynamic Data system, "auto-generate where" links in the query string.
      /// 
      /// THIS ISN'T USED FOR A POCODataSource, but is required by the IDynamicDataSource interface.
      /// </summary>
      bool IDynamicDataSource.AutoGenerateWhereClause {
         // These are auto-properties that only store a value. Nothing in this control reads them.
         get;
         set;
      }

      /// <summary>
      /// On one level, this isn't needed for a POCOManager source. Its for a Linq to SQL and Entity Framework style data source
      /// that requires a real data context.
      /// 
      /// This is useful when you have multiple data context classes 
      /// where one context contains another. When the Table(s) belong to that 
      /// other context you can set this to indicated the context type
      ///
      /// The default value is null which implying that the only data context is the one being returned by <see cref="ContextType"/> 
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Type DataContextType {
         get {
            return this.GetView().DataContextType;
         }
         set {
            // The context type comes from the view. Assigning it here is rejected so it cannot
            // disagree with the view.
            throw new NotSupportedException();
         }
      }

      /// <summary>
      /// The Context Type is the type of the context used to accomplish this data operation.
      /// 
      /// It returns the value of DataContextType.
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
      public Type ContextType {
         get {
            return DataContextType;
         }
         set {
            // This is the same value as DataContextType, and it rejects assignment for the same
            // reason.
            throw new NotSupportedException();
         }
      }

      /// <summary>
      /// If true, allow delete operation on the data
      /// </summary>
      bool IDynamicDataSource.EnableDelete {
         get;
         set;
      }

      /// <summary>
      /// If true, the data source allow the insert operation on the data
      /// </summary>
      bool IDynamicDataSource.EnableInsert {
         get;
         set;
      }

      /// <summary>
      /// If true, the data source allow update operation on the data
      /// </summary>
      protected bool fEnableUpdate = true;
      /// <summary>
      /// Unlike EnableInsert and EnableDelete, this one has a backing field and defaults to true.
      /// </summary>
      public bool EnableUpdate {
         get {
            return this.fEnableUpdate;
         }
         set {
            this.fEnableUpdate = value;
         }
      }

      /// <summary>
      /// To use the POCOType instead of this, supply this EntitySetName:
      /// EntitySetName:$type$:typeAssemblyQualifiedName:assemblyName:config file(optional):config section(optional).
      /// For instance, the following will resolve to a StockEntityContext type:
      ///     EntitySetName:$type$:GarlaNia.POCO.Samples.StockEntityContext:GarlaNia.POCO.Samples:App
      /// 
      /// If you assign POCOType, this value will get overwritten.
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string EntitySetName {
         get {
            return this.GetView().EntitySetName;
         }
         set {
            // The value is derived from the view, so assignment is rejected.
            throw new NotSupportedException();
         }
      }


      /// <summary>
      /// This is triggered when an exception occurs during an operation. This allows exceptions
      /// to be handled within the Page class instead of having to catch them in each EventHandler.
      /// This event can be used for display or logging purposes.
      /// <remarks>This event is triggered for all operations that can cause an exception.</remarks>
      /// </summary>
      private EventHandler<System.Web.DynamicData.DynamicValidatorEventArgs> fException;
      event EventHandler<System.Web.DynamicData.DynamicValidatorEventArgs> IDynamicDataSource.Exception {
         add { this.fException += value; }
         remove { this.fException -= value; }
      }

      /// <summary>
      /// POCO Manager Contexts don't provide a way to add the WHERE clause
      /// to queries. The value is only stored.
      /// </summary>
      string IDynamicDataSource.Where {
         get;
         set;
      }


      /// <summary>
      /// POCO Manager Contexts don't provide a way to add the WHERE clause
      /// to queries. 
      /// </summary>
      ParameterCollection IDynamicDataSource.WhereParameters {
         // A new empty collection is returned on each read, so parameters added to it are lost.
         get { return new ParameterCollection(); }
      }

      #endregion

      #region Data Source View Handling

      /// <summary>
      /// Return POCO DataSource View for existing POCO DataSource. This
      /// is called by page bindings when creating a new form to cache the
      /// view and improve performance (i.e. minimize construction).
      /// </summary>
      protected virtual POCODataSourceView GetView () {
         // Only one view is ever created and kept. When view state is already being tracked, the
         // new view is made to track too, so its state changes persist.
         if (this.fView == null) {
            this.fView = this.CreateDataSourceView();
            if (this.IsTrackingViewState) {
               ((IStateManager)this.fView).TrackViewState();
            }
         }
         return this.fView;
      }

      /// <summary>
      /// Creates a POCO datasource view for this POCO datasource control since
      /// all control DataSourceControl derived child classes must implement
      /// this as all control view information/event are expected to come via
      /// a DataSourceView.
      /// </summary>
      protected virtual POCODataSourceView CreateDataSourceView () {
         return new POCODataSourceView(this, cDefaultViewName, this.Context);
      }

      /// <summary>
      /// Retrieves a POCO datasource view for this POCO datasource control
      /// and provides it to the caller.
      /// 
      /// Caller should provide "DefaultView" as the value of the viewName
      /// parameter. POCO datasources only support a single DefaultView at
      /// this time so all other values will result in an exception.
      /// </summary>
      /// <param name="pViewName">Name of datasource view.</param>
      protected override DataSourceView GetView (string pViewName) {
         // An empty name is treated as a request for the default view.
         if (pViewName != string.Empty) {
            if (pViewName == null || !string.Equals(pViewName, cDefaultViewName, StringComparison.OrdinalIgnoreCase)) {
               // Only "DefaultView" is accepted, compared without regard to case. A null name is
               // rejected as well.
               throw new ArgumentException("Only allowed value for pViewName is \"" + cDefaultViewName + "\".", "viewName");
            }
         }
         return this.GetView();
      }

      /// <summary>
      /// Return collection of view names for POCO datasource control. Since
      /// POCO datasources only support a single DefaultView, the returned
      /// string collection will always just have the DefaultView in it.
      /// </summary>
      protected override ICollection GetViewNames () {
         if (this.fViewNames == null) {
            // The names array is built once and reused on every call.
            this.fViewNames = new string[] {
                                POCODataSource.cDefaultViewName
                            };
         }
         return this.fViewNames;
      }

      /// <summary>
      /// If caller tries to subscribe to data source change notification
      /// event warn then that the event is not supported since the view for
      /// POCO datasources don't actually provide such notifications.
      /// </summary>
      event EventHandler IDataSource.DataSourceChanged {
         // Subscribing or unsubscribing throws, so data-bound controls cannot listen for changes
         // through this event.
         add { throw new NotSupportedException(); }
         remove { throw new NotSupportedException(); }
      }

      #endregion

      #region View State
      // The view's state (its POCOTypeName) travels with the control's across postbacks.
      protected override void LoadViewState (object pSavedState) {
         Pair vState = (Pair)pSavedState;
         base.LoadViewState(vState.First);
         ((IStateManager)this.GetView()).LoadViewState(vState.Second);
      }

      protected override object SaveViewState () {
         return new Pair(base.SaveViewState(), this.fView == null ? null : ((IStateManager)this.fView).SaveViewState());
      }

      protected override void TrackViewState () {
         base.TrackViewState();
         if (this.fView != null) ((IStateManager)this.fView).TrackViewState();
      }
      #endregion

      #region Member Variables
      protected POCODataSourceView fView;
      protected ICollection fViewNames;
      private const string cDefaultViewName = "DefaultView";
      #endregion

   }
}
