using System;

namespace GarlaNia.DataSources.Attributes
{
  /// <summary>
  /// Put this on a metadata class to name the POCO class that it describes. The POCOEntityDescriptor
  /// of the metadata class then describes that POCO class.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public class ActualPOCOTypeAttribute : Attribute
  {
    public ActualPOCOTypeAttribute(Type pActualPOCOType)
    {
      ActualPOCOType = pActualPOCOType;
    }

    /// <summary>
    /// The POCO class.
    /// </summary>
    public Type ActualPOCOType { get; set; }
  }
}
