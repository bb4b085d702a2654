using System;
using GarlaNia.DataSources.EntityDAO;
using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.Attributes
{
  /// <summary>
  /// This class-level attribute provides a default for the EntityDAODataSource.
  /// 
  /// The defaults it decides for are: the method names to call for Select, Update, Insert
  /// and Delete.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class EntityDAODataSourceDefaultsAttribute : Attribute
  {
    /// <summary>
    /// Creats the attribute
    /// </summary>
    public EntityDAODataSourceDefaultsAttribute()
    {
    }

    /// <summary>
    /// Creates the attribute, assigning a default method for the Select feature.
    /// </summary>
    /// <param name="pSelectMethod">The name of the method to call on the Entity DAO for select</param>
    public EntityDAODataSourceDefaultsAttribute(String pSelectMethod)
    {
      // Only Select gets a default; the other three method names stay null.
      SelectMethod = pSelectMethod;
    }

    /// <summary>
    /// Creates the attribute, assigning default methods for all four database features.
    /// </summary>
    /// <param name="pSelectMethod">The name of the method to call on the Entity DAO for select</param>
    /// <param name="pUpdateMethod">The name of the method to call on the Entity DAO for update</param>
    /// <param name="pInsertMethod">The name of the method to call on the Entity DAO for insert</param>
    /// <param name="pDeleteMethod">The name of the method to call on the Entity DAO for delete</param>
    public EntityDAODataSourceDefaultsAttribute(String pSelectMethod, String pUpdateMethod, 
      String pInsertMethod, String pDeleteMethod)
    {
      // All four names are held as given; nothing here checks that the DAO has such methods.
      SelectMethod = pSelectMethod;
      UpdateMethod = pUpdateMethod;
      InsertMethod = pInsertMethod;
      DeleteMethod = pDeleteMethod;
    }

    /// <summary>
    /// The default name for the method in the Entity DAO for Select
    /// </summary>
    public String SelectMethod { get; set; }

    /// <summary>
    /// The default name for the method in the Entity DAO for Insert
    /// </summary>
    public String InsertMethod { get; set; }

    /// <summary>
    /// The default name for the method in the Entity DAO for Update
    /// </summary>
    public String UpdateMethod { get; set; }

    /// <summary>
    /// The default name for the method in the Entity DAO for Delete
    /// </summary>
    public String DeleteMethod { get; set; }

  }
}
