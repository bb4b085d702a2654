// Stand-in for System.Web.UI.WebControls.Expressions and System.Web.UI.WebControls.IQueryableDataSource
// (System.Web.Extensions on .NET), which Mono's runtime lacks (its 4.8-api reference assembly names
// IQueryableDataSource; the type here takes precedence, warning CS0436). Only the members
// GarlaNia.DataSources calls. It is compiled into GarlaNia.DataSources.dll: the library's csproj
// links this file into its Compile items.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace System.Web.UI.WebControls {
  /// <summary>
  /// A data source control whose query the expressions change.
  /// </summary>
  public interface IQueryableDataSource : IDataSource {
  }
}

namespace System.Web.UI.WebControls.Expressions {
  /// <summary>
  /// One expression that changes the query of a data source.
  /// </summary>
  public abstract class DataSourceExpression {
    public Control Owner { get; private set; }
    public HttpContext Context { get; private set; }
    public IQueryableDataSource DataSource { get; private set; }

    public virtual void SetContext(Control owner, HttpContext context, IQueryableDataSource dataSource) {
      Owner = owner;
      Context = context;
      DataSource = dataSource;
    }

    /// <summary>
    /// Returns the source query with this expression applied.
    /// </summary>
    public abstract IQueryable GetQueryable(IQueryable source);
  }

  /// <summary>
  /// The expressions of a data source, applied in order.
  /// </summary>
  public class DataSourceExpressionCollection : Collection<DataSourceExpression> {
  }

  /// <summary>
  /// A further sort key of an OrderByExpression.
  /// </summary>
  public class ThenBy {
    public string DataField { get; set; }
    public SortDirection Direction { get; set; }
  }

  /// <summary>
  /// Orders the query by DataField, then by each ThenBy in turn.
  /// </summary>
  public class OrderByExpression : DataSourceExpression {
    private Collection<ThenBy> fThenByExpressions = new Collection<ThenBy>();

    public string DataField { get; set; }
    public SortDirection Direction { get; set; }
    public Collection<ThenBy> ThenByExpressions { get { return fThenByExpressions; } }

    public override IQueryable GetQueryable(IQueryable source) {
      if (string.IsNullOrEmpty(DataField)) return source;
      source = Order(source, DataField, Direction == SortDirection.Descending ? "OrderByDescending" : "OrderBy");
      foreach (ThenBy vThenBy in fThenByExpressions) {
        source = Order(source, vThenBy.DataField, vThenBy.Direction == SortDirection.Descending ? "ThenByDescending" : "ThenBy");
      }
      return source;
    }

    /// <summary>
    /// Calls the Queryable method on source with a key selector for the (dotted) property path.
    /// </summary>
    private static IQueryable Order(IQueryable source, string dataField, string method) {
      ParameterExpression vRow = Expression.Parameter(source.ElementType, "row");
      Expression vKey = vRow;
      foreach (string vMember in dataField.Split('.')) {
        vKey = Expression.PropertyOrField(vKey, vMember.Trim());
      }
      LambdaExpression vSelector = Expression.Lambda(vKey, vRow);
      return source.Provider.CreateQuery(Expression.Call(typeof(Queryable), method,
        new Type[] { source.ElementType, vKey.Type }, source.Expression, Expression.Quote(vSelector)));
    }
  }
}
