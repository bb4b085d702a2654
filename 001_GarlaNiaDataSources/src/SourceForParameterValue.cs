namespace GarlaNia.DataSources
{
  /// <summary>
  /// Defines all the ways that a parameter finds its value.
  /// </summary>
  public enum SourceForParameterValue
  {
    /// <summary>
    /// SelectArgs takes the value from the select arguments instead of from the page or request.
    /// </summary>
    Direct, Control, SpecialControl, FormField, QueryString, Cookie, Session, UrlRouting, Profile, SelectArgs
  }
}
