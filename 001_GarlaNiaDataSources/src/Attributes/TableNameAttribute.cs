using System;

namespace GarlaNia.DataSources.Attributes
{
  /// <summary>
  /// Names the database table of an entity. Put it on the entity class, its metadata class or its
  /// EntityDAO class.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public class TableNameAttribute : Attribute
  {
    public TableNameAttribute(string pTableName)
    {
      TableName = pTableName;
    }

    /// <summary>
    /// The actual table name.
    /// </summary>
    public string TableName { get; set; }
  }
}
