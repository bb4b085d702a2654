using System;

namespace GarlaNia.DataSources.Attributes
  {
  /// <summary>
  /// One per class. Using the parameterless constructor leaves EntityDAOType null until it is
  /// assigned.
  /// </summary>
  [AttributeUsage (AttributeTargets.Class, AllowMultiple = false)]
  public class EntityDAOTypeAttribute : System.Attribute
    {
    public EntityDAOTypeAttribute ()
      {
      }

    public EntityDAOTypeAttribute (Type pEntityDAOType)
      {
      EntityDAOType = pEntityDAOType;
      }

    /// <summary>
    /// The type of the object that subclasses EntityDAO.
    /// </summary>
    public Type EntityDAOType { get; set; }
    }
  }
