using System;

namespace GarlaNia.DataSources
{
  /// <summary>
  /// Extension methods used across the library.
  /// </summary>
  public static class ExtensionMethods
  {
    /// <summary>
    /// True when pType is, inherits or implements a type constructed from the open generic type,
    /// such as List&lt;Order&gt; for IEnumerable&lt;&gt; or OrderDAO for ADOEntityDAO&lt;&gt;.
    /// </summary>
    /// <param name="pType">The type to check.</param>
    /// <param name="pOpenGenericType">A generic type definition, such as typeof(IEnumerable&lt;&gt;).</param>
    public static bool IsForGenericTypes(this Type pType, Type pOpenGenericType)
    {
      for (Type vType = pType; vType != null; vType = vType.BaseType)
      {
        if (vType.IsGenericType && vType.GetGenericTypeDefinition() == pOpenGenericType)
          return true;
      }
      if (pOpenGenericType.IsInterface)
      {
        foreach (Type vInterface in pType.GetInterfaces())
        {
          if (vInterface.IsGenericType && vInterface.GetGenericTypeDefinition() == pOpenGenericType)
            return true;
        }
      }
      return false;
    }
  }
}
