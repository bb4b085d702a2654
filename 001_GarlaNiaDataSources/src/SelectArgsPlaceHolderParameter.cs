using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources
{
  /// <summary>
  /// Stands in SelectParameters for the SelectArgs parameter of the SelectMethod. The data source
  /// view assigns the SelectArgs of each select, and the parameter passes it to the method.
  /// </summary>
  public class SelectArgsPlaceHolderParameter : Parameter
  {
    private SelectArgs fSelectArgs;

    public SelectArgsPlaceHolderParameter()
    {
    }

    protected SelectArgsPlaceHolderParameter(SelectArgsPlaceHolderParameter pOriginal)
      : base(pOriginal)
    {
      fSelectArgs = pOriginal.fSelectArgs;
    }

    /// <summary>
    /// Called by the data source view before each select with the SelectArgs to pass on.
    /// </summary>
    public void AssignSelectArgs(SelectArgs pSelectArgs)
    {
      fSelectArgs = pSelectArgs;
      // Mono's Parameter.GetValue hands back its stored value while the new one Equals it (SelectArgs
      // compare by value) and converts a value of Type Object through IConvertible, where .NET hands
      // on the new value as is; so this one is stored and the Type is left empty.
      ViewState["ParameterValue"] = pSelectArgs;
      Type = TypeCode.Empty;
    }

    /// <summary>
    /// The value is the SelectArgs assigned for the current select.
    /// </summary>
    protected override object Evaluate(HttpContext pContext, Control pControl)
    {
      return fSelectArgs;
    }

    protected override Parameter Clone()
    {
      return new SelectArgsPlaceHolderParameter(this);
    }
  }
}
