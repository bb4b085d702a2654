using System;
using System.Collections.Generic;

namespace GarlaNia.DataSources.DataContext
{
  /// <summary>
  /// This interface must be implemented by your DataContext object in order for its extension method determination techniques to work.
  /// </summary>
  public interface IDataContext
  {
    /// <summary>
    /// Some DataContexts, like Entity Framework, provide an enumerated list of
    /// entities it owns. Since the "OwnedTypes" is just the entity class name
    /// and not the actual System.Type, this property helps you lookup the operative type
    /// from the class name.
    /// 
    /// Your IDataContext implementation should return a meaningful collection back.
    /// If not, then its your responsibility to provide some other way of resolving the type 
    /// when the same class name is used for entity classes in more than one namespace.
    /// </summary>
    IEnumerable<Type> OwnedTypes { get; }
  }
}
