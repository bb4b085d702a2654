using System.Collections.Generic;
using System.Data.Linq;

namespace GarlaNia.DataSources.EntityDAO
{
  /// <summary>
  /// Entities that wish to partake in validation must implement this interface on the entity.
  /// </summary>
  public interface IValidateEntity
  {
    /// <summary>
    /// The ChangeAction tells the entity whether it is being inserted, updated or deleted, so rules
    /// can differ by action.
    /// </summary>
    IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate (ChangeAction pAction);
  }
}
