using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GarlaNia.DataSources.DynamicData
{
  /// <summary>
  /// Reports all the validation errors that an entity's Validate method returned.
  /// </summary>
  public class MultipleValidationException : ValidationException
  {
    /// <summary>
    /// The message joins the error messages, one per line.
    /// </summary>
    public MultipleValidationException(IEnumerable<ValidationResult> pValidationResults)
      : base(string.Join(Environment.NewLine, pValidationResults.Select(vResult => vResult.ErrorMessage)))
    {
    }
  }
}
