using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.DynamicData;

using GarlaNia.DataSources.Descriptors;
namespace GarlaNia.DataSources
  {
  /// <summary>
  /// This is a SelectParameter that you can add SelectParameters that lets you enter the 
  /// name of a column in the Entity to use as the source of its value. 
  /// </summary>
  /// <remarks>
  /// When PropertyNameOnEntity is set, the parameter's Name becomes that property name
  /// enclosed in curly braces, making it a token.
  /// </remarks>
  public class SmartSelectParameter : BaseSmartParameter
    {

    public SmartSelectParameter ()
      {
      }

    public SmartSelectParameter (string pPropertyNameOnEntity, SourceForParameterValue pSourceForValue, string pValue) :
        base (pPropertyNameOnEntity, pSourceForValue, pValue)
      {
      }

    public SmartSelectParameter (Parameter pOriginal) : base (pOriginal)
      {
      }

    /// <summary>
    /// Creates the SelectParameter object and assigns it [Name]. It uses the
    /// IDynamicDataSource to collect supporting ColumnData.
    /// </summary>
    /// <param name="pDataSource">IDynamicDataSource that is the parent of this
    /// SelectParameter's collection.</param>
    /// <returns>The new SelectParameter object with properties assigned.</returns>
    protected override Parameter CreateParameter (IDynamicDataSource pDataSource)
      {
      // The base does all of the work of getting standard Parameter attributes.
      Parameter lParam = base.CreateParameter (pDataSource);

      // With no PropertyNameOnEntity, the name set by the base is kept unchanged.
      if (!string.IsNullOrEmpty (this.PropertyNameOnEntity))
        {
        // A property "CustomerId" yields the token "{CustomerId}". MapTokensToValues trims the
        // braces again when it looks the token up.
        lParam.Name = "{" + this.PropertyNameOnEntity + "}";
        }

      return lParam;
      }

    protected override Parameter Clone ()
      {
      return new SmartSelectParameter (this);
      }
    }
  }
