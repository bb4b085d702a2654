using System;

namespace GarlaNia.DataSources.Attributes
{
  /// <summary>
  /// Put this on a Select method that takes a SelectArgs parameter to declare which parts of
  /// SelectArgs it supports. SelectArgs.ValidateSelectArgs rejects a Where clause or filter the
  /// method does not support, and clears an unsupported sort expression or paging.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
  public class SelectArgsAttribute : Attribute
  {
    /// <summary>The method applies SelectArgs.WhereClause.</summary>
    public bool WhereClause { get; set; }
    /// <summary>The method applies SelectArgs.FilterExpressions.</summary>
    public bool FilterExpressions { get; set; }
    /// <summary>The method applies SelectArgs.SortExpression.</summary>
    public bool SortExpression { get; set; }
    /// <summary>The method applies SelectArgs.StartRowIndex and MaximumRows.</summary>
    public bool Paging { get; set; }
  }
}
