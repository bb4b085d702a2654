using System.Web.UI;

namespace GarlaNia.DataSources
{
  /// <summary>
  /// This defines a parameter that must be initialized by the
  /// data source control that owns it.
  /// </summary>
  public interface IParameterNeedsInit
  {
    /// <summary>
    /// Called by the owning data source control with itself, so the parameter can reach that
    /// control.
    /// </summary>
    void OnInit(Control pDataSource);
  }
}
