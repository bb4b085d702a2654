namespace GarlaNia.DataSources.DataContext
{
  /// <summary>
  /// Marks a POCO class that POCODataContext.AutoRegisterPOCOTypes registers.
  /// </summary>
  public interface IAutoRegisterWithPOCODataContext
  {
  }
}
