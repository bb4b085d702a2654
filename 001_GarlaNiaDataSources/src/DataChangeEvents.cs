using System;

namespace GarlaNia.DataSources {
  /// <summary>
  /// Include the Entity object. That's all.  Additional developer events
  /// can be added to derived classes.
  /// </summary>
  public abstract class BaseDataChangeEventArgs : EventArgs {
    /// <summary>
    /// Entity and Operation are set only here and cannot be changed by handlers.
    /// </summary>
    public BaseDataChangeEventArgs(object pEntity, System.Web.UI.DataSourceOperation pOperation) {
      this.Entity = pEntity;
      this.Operation = pOperation;
    }
    /// <summary>
    /// The Entity object.
    /// </summary>
    public object Entity { get; private set; }
    /// <summary>
    /// Which operation that was requested.  It cannot be Select.
    /// </summary>
    public System.Web.UI.DataSourceOperation Operation { get; private set; }
  }

  /// <summary>
  /// Provides the EntityObject object that is being updated and the cancel flag
  /// </summary>
  public class DataChangingEventArgs : BaseDataChangeEventArgs {
    public DataChangingEventArgs(object pEntity, System.Web.UI.DataSourceOperation pOperation) :
      base(pEntity, pOperation) {
        // Starts false, so the operation goes ahead unless a handler sets it.
        this.Cancel = false;
    }
    /// <summary>
    /// If set to true in your event handler, it cancels the operation.
    /// </summary>
    public bool Cancel { get; set; }
  }
  /// <summary>
  /// Provides the Entity object that is being updated and an exception if an exception was thrown.
  /// </summary>
  public class DataChangedEventArgs : BaseDataChangeEventArgs {
    public DataChangedEventArgs(object pEntity, System.Web.UI.DataSourceOperation pOperation, Exception pException) :
      base(pEntity, pOperation) {
      // Null when the operation succeeded.
      this.Exception = pException;
    }
    /// <summary>
    /// If an exception was thrown, this contains it.
    /// </summary>
    public Exception Exception { get; private set; }

    /// <summary>
    /// Allows you to set this flag to indicate you were able to handle the exception. If it
    /// isn't handled, the exception is rethrown.
    /// </summary>
    public bool ExceptionHandled { get; set; }
  }
}
