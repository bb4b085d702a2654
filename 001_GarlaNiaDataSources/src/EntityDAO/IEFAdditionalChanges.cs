using System.Collections.Generic;
using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.EntityDAO
{
  /// <summary>
  /// This interface is used by Entity Framework entities to indicate that they allow
  /// you to collect BaseEFAdditionalChanges objects indicating that the EntityDAO must
  /// perform actions on parent/child entities in addition to this one.
  /// </summary>
  /// <remarks>Because some BaseEFAdditionalChanges need to know the RowState, they can only be populated in OnValidate overrides
  /// and must be processed in OnValidate overrides in the EntityDAO.</remarks>
  public interface IEFAdditionalChanges
  {
    /// <summary>
    /// This provides access to the collection that stores the additional changes.
    /// 
    /// It can be null when HasAdditionalChanges is true. So, test for null on each
    /// BaseEFAdditionalChanges instance.
    /// </summary>
    List<BaseEFAdditionalChanges> AdditionalChanges { get; }
  }
}
