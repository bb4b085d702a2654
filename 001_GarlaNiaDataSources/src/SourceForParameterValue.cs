namespace GarlaNia.DataSources
{
  /// <summary>
  /// Defines all the ways that a parameter finds its value.
  /// </summary>
  public enum SourceForParameterValue
  {
    /// <summary>
    /// Unassigned, the zero value, is a source not yet chosen. SelectArgs takes the value from the
    /// select arguments instead of from the page or request.
    /// </summary>
    Unassigned, Direct, Control, SpecialControl, FormField, QueryString, Cookie, Session, UrlRouting, Profile, SelectArgs
  }
}
