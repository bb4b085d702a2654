using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Web;
using System.Web.DynamicData;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using GarlaNia.DataSources.Descriptors;

namespace GarlaNia.DataSources {


  /// <summary>
  /// Serves as the base class for parameters that implement all the features
  /// requested by DynamicData.  You may inherit it for custom work.
  /// 
  /// While it makes sense to support this class for all warehouse
  /// types, it has been tested in EntityDataSource and EntityDAODataSource only.
  /// 
  /// Does not support the Evaluate method. It must have access to the DynamicData object.
  /// </summary>
  public abstract class BaseSmartParameter : Parameter, IWhereParametersProvider {
    /// <summary />
    public BaseSmartParameter() : base() { }
    /// <summary />
    public BaseSmartParameter(string pPropertyNameOnEntity, SourceForParameterValue pSourceForValue, string pValue) : base() {
      // pValue is stored as DefaultValue, which is also what the Value property reads.
      this.PropertyNameOnEntity = pPropertyNameOnEntity;
      this.SourceForValue = pSourceForValue;
      this.DefaultValue = pValue;
    }
    /// <summary />
    public BaseSmartParameter(Parameter pOriginal) : base(pOriginal) {
      // Only settings kept by this class are copied when the source is also a BaseSmartParameter.
      // Other parameters get only what the Parameter base copies.
      BaseSmartParameter _SP = pOriginal as BaseSmartParameter;
      if (_SP != null) {
        this.PropertyNameOnEntity = _SP.PropertyNameOnEntity;
        this.SourceForValue = _SP.SourceForValue;
      }
    }



    #region Exposed Properties
    /// <summary>
    /// Specifies a property name on the Entity class that will be used to determine other properties like Type and Size through business logic.
    /// It must be a case insensitive match to an actual property name on the Entity class.
    /// </summary>
    [Category("Parameter")]
    [Description("Specifies a property name on the Entity class that will be used to determine other properties like Type and Size through business logic. It must be a case insensitive match to an actual property name on the Entity class.")]
    [DefaultValue("")]
    public virtual string PropertyNameOnEntity {
      get {
        // Kept in ViewState under "PropertyName", so it survives postbacks. A missing entry reads
        // as an empty string.
        object _Value = this.ViewState["PropertyName"];
        if (_Value == null) {
          return String.Empty;
        } else {
          return (string)_Value;
        }
      }
      set {
        // Writes and raises OnParameterChanged only when the value differs, so setting the same
        // value does not mark the parameter changed.
        if (this.PropertyNameOnEntity != value) {
          this.ViewState["PropertyName"] = value;
          this.OnParameterChanged();
        }
      }
    }

    /// <summary>
    /// Reference where to get the value for this parameter.
    /// This controls how it works with the given values in DefaultValue.
    /// </summary>
    public virtual SourceForParameterValue SourceForValue {
      get {
        // A missing ViewState entry means Direct.
        object _SourceForValue = this.ViewState["SourceForValue"];
        if (_SourceForValue == null) {
          return SourceForParameterValue.Direct;
        } else {
          return (SourceForParameterValue)_SourceForValue;
        }
      }
      set {
        if (this.SourceForValue != value) {
          this.ViewState["SourceForValue"] = value;
          this.OnParameterChanged();
        }
      }
    }
    /// <summary>
    /// Provided for architectures that are more dynamic and want to set the Parameter.Value, not the DefaultValue.
    /// </summary>
    public virtual string Value {
      get {
        // Value and DefaultValue are the same storage, so setting either changes both.
        return base.DefaultValue;
      }
      set {
        base.DefaultValue = value;
      }
    }
    #region Extra Properties Reclassified
    /// <summary>
    /// Hide DataType in the Designer and WhereClause API since we derive it from the value type.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new System.TypeCode Type {
      get { return base.Type; }
      set { base.Type = value; }
    }
    /// <summary>
    /// Hide DbType in the Designer and WhereClause API since we derive it from the value type.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new System.Data.DbType DbType {
      get { return base.DbType; }
      set { base.DbType = value; }
    }
    /// <summary>
    /// Hide Size in the Designer and WhereClause API since we derive it from the value type.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new int Size {
      get { return base.Size; }
      set { base.Size = value; }
    }
    #endregion
    #endregion

    #region overrides
    /// <summary>
    /// Clone must be implemented but CreateParameter is what should be called for clones with
    /// business logic implemented for a DynamicData Control.
    /// 
    /// This doesn't implement Clone. Be sure to override it if cloning is supposed to be supported.
    /// </summary>
    /// <returns></returns>
    protected override Parameter Clone() {
      // Derived classes that are cloned must override this, or cloning fails at runtime.
      throw new NotImplementedException("Must override");
    }

    /// <summary>
    /// This is the API called by EntityDataSource, which used it to store both
    /// the Paramater and it and matching Column together for new/edit a value in the
    /// class and to generate Where Clauses.
    /// </summary>
    /// <param name="pDataSource"></param>
    /// <returns></returns>
    public IEnumerable<Parameter> GetWhereParameters(IDynamicDataSource pDataSource) {
      // Always one parameter, built fresh on each call through CreateParameter.
      var _Params = new List<Parameter>() { CreateParameter(pDataSource) };
      return _Params;
    }        

    /// <summary>
    /// This take the pre-set value and other settings and creates a SmartParameterData object
    /// to return its value.      
    /// </summary>
    /// <remarks>
    /// Override this method with any worklow you need to use different information
    /// offered by DynamicData.HttpContext, such as a route segment.
    /// </remarks>
    /// <param name="pDataSource"></param>
    /// <returns></returns>
    protected virtual Parameter CreateParameter(IDynamicDataSource pDataSource) {
      // The parameter is built from the stored value and source. A null is passed to GetParameter,
      // and the data source argument is not used here.
      var _Data = new SmartParameterData("") {
        Value = this.Value,
        SourceForValue = this.SourceForValue
      };
      Parameter _P = _Data.GetParameter(null);
      return _P;
    }

    /// <summary>
    /// Not reliable. You must call GetWhereParameters. If you call Evaluate, it throws an exception.
    /// </summary>
    /// <param name="pContext"></param>
    /// <param name="pControl"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException" />
    protected override object Evaluate(HttpContext pContext, Control pControl) {
      // Always throws, because the value must come through GetWhereParameters and CreateParameter.
      throw new InvalidOperationException("Must call GetWhereParameters() method instead of Evaluate.");
    }
    #endregion

  }
}
