using System;
using System.Collections;
using System.Web;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;

using GarlaNia.DataSources.DynamicData.Providers;

namespace GarlaNia.DataSources {
   /// <summary>
   /// The single view of a POCODataSource. It knows the POCO type and supplies one instance of it,
   /// which is what a select returns, so Dynamic Data can generate the fields and validators.
   /// </summary>
   public class POCODataSourceView : DataSourceView, IStateManager {
      #region Constructors
      /// <summary>
      /// DataSourceView's constructor subscribes to its owner's DataSourceChanged, which the
      /// POCODataSource rejects, so the base gets an ObjectDataSource of its own as owner.
      /// </summary>
      public POCODataSourceView (POCODataSource pOwner, string pViewName, HttpContext pContext)
         : base(new ObjectDataSource(), pViewName) {
         fOwner = pOwner;
      }
      #endregion

      #region Properties
      /// <summary>
      /// The name of the POCO type. Assigning POCOType replaces it with that type's name.
      /// </summary>
      public string POCOTypeName {
         get {
            return (string)fViewState["POCOTypeName"] ?? string.Empty;
         }
         set {
            if (this.POCOTypeName != value) {
               fViewState["POCOTypeName"] = value;
               fPOCOType = null;
               fPOCOInstance = null;
            }
         }
      }

      /// <summary>
      /// The POCO type, resolved from POCOTypeName on first use. Null when neither is assigned.
      /// </summary>
      public Type POCOType {
         get {
            if (fPOCOType == null && !string.IsNullOrEmpty(this.POCOTypeName)) {
               fPOCOType = BuildManager.GetType(this.POCOTypeName, false);
               if (fPOCOType == null)
                  throw new ArgumentException("Cannot identify the type [" + this.POCOTypeName + "] which is specified in the POCOTypeName property of the POCODataSource. Check its spelling and confirm that it specifies the full namespace.");
            }
            return fPOCOType;
         }
         set {
            this.POCOTypeName = value == null ? string.Empty : value.AssemblyQualifiedName;
            fPOCOType = value;
         }
      }

      /// <summary>
      /// The POCO instance, created once: by the CreatePOCOInstance handlers, else by POCOType's
      /// parameterless constructor. A handler's instance also supplies POCOType when it is unassigned.
      /// </summary>
      public object POCOInstance {
         get {
            if (fPOCOInstance == null) {
               CreatePOCOInstanceEventArgs vArgs = new CreatePOCOInstanceEventArgs(this.POCOType);
               if (fCreatePOCOInstance != null)
                  fCreatePOCOInstance(fOwner, vArgs);
               if (vArgs.POCOInstance != null) {
                  if (fPOCOType == null) fPOCOType = vArgs.POCOInstance.GetType();
                  fPOCOInstance = vArgs.POCOInstance;
               } else {
                  if (this.POCOType == null)
                     throw new InvalidOperationException("Assign the POCOType or POCOTypeName property of the POCODataSource, or create the instance in its CreatePOCOInstance event.");
                  fPOCOInstance = Activator.CreateInstance(this.POCOType);
               }
            }
            return fPOCOInstance;
         }
      }

      /// <summary>
      /// The data context type whose model provider has a table for POCOType, or null.
      /// </summary>
      public Type DataContextType {
         get {
            return this.POCOType == null ? null : EntityDAOModelProvider.FindDataContext(this.POCOType, false);
         }
      }

      /// <summary>
      /// "EntitySetName:$type$:" followed by the POCO type's full name and its assembly's name, or null
      /// without a POCOType.
      /// </summary>
      public string EntitySetName {
         get {
            Type vType = this.POCOType;
            return vType == null ? null : "EntitySetName:$type$:" + vType.FullName + ":" + vType.Assembly.GetName().Name;
         }
      }
      #endregion

      #region Events
      /// <summary>
      /// Raised with the POCODataSource as the sender when the POCO instance is first needed.
      /// </summary>
      public event EventHandler<CreatePOCOInstanceEventArgs> CreatePOCOInstance {
         add { fCreatePOCOInstance += value; }
         remove { fCreatePOCOInstance -= value; }
      }
      #endregion

      #region DataSourceView
      /// <summary>
      /// Returns the POCO instance as the only row.
      /// </summary>
      protected override IEnumerable ExecuteSelect (DataSourceSelectArguments pArguments) {
         return new object[] { this.POCOInstance };
      }
      #endregion

      #region IStateManager
      bool IStateManager.IsTrackingViewState {
         get { return ((IStateManager)fViewState).IsTrackingViewState; }
      }

      void IStateManager.LoadViewState (object pState) {
         ((IStateManager)fViewState).LoadViewState(pState);
      }

      object IStateManager.SaveViewState () {
         return ((IStateManager)fViewState).SaveViewState();
      }

      void IStateManager.TrackViewState () {
         ((IStateManager)fViewState).TrackViewState();
      }
      #endregion

      #region Member Variables
      private POCODataSource fOwner;
      private StateBag fViewState = new StateBag();
      private Type fPOCOType;
      private object fPOCOInstance;
      private EventHandler<CreatePOCOInstanceEventArgs> fCreatePOCOInstance;
      #endregion
   }
}
