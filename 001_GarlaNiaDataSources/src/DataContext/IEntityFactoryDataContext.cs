using System;

namespace GarlaNia.DataSources.DataContext
{
  /// <summary>
  /// This interface is implemented by your DataContext if it wants to create
  /// instances of the EntityDAO or the Entity, Since many of the DataContexts
  /// already have that ability, we needed to mark it.
  /// </summary>
  /// <remarks>The naming of the type is for cases where the data context provides entity class or
  /// properties instances.</remarks>
  public interface IEntityFactoryDataContext
  {
    /// <summary>
    /// Creates an instance of an entity based on the type you specify.
    /// </summary>
    /// <param name="pEntityType">Any type, but should be an object that derives from BaseEntity (and optionally is attributed with
    /// EntityMapAttribute)</param>
    /// <returns>An instance or throws an exception</returns>
    Object CreateEntity(Type pEntityType);

    /// <summary>
    /// Creates an instance of an EntityDAO based on the type you specify
    /// </summary>
    /// <param name="pEntityDAOType">Any type, but should be an object that derives from BaseEntityDAO</param>
    /// <returns>An instance or throws an exception</returns>
    Object CreateEntityDAO(Type pEntityDAOType);

    /// <summary>
    /// Some DataContexts have the ability for an EntityDAO type to communicate with it, and have a method
    /// to release the EntityDAO instance in a way that leaves it reusuable by a later call to CreateEntityDAO.
    /// 
    /// That is, because of the ability to create the object, you know a release method.
    /// 
    /// When this method returns false, you do not need to call ReleaseEntityDAO.
    /// When this method returns true, you should call ReleaseEntityDAO soon, preferably right after you are done with the
    /// EntityDAO method.
    /// </summary>
    /// <returns>true=EntityDAO instance can be released, false=the EntityDAO instance cannot be released (the default construction state)</returns>
    bool HandlesReleaseEntityDAO();

    /// <summary>
    /// Releases an EntityDAO instance. Only call this when HandlesReleaseEntityDAO returns true.
    /// </summary>
    /// <param name="pEntityDAO">The instance to release</param>
    /// <returns>true=released, false=could not be released.</returns>
    bool ReleaseEntityDAO(Object pEntityDAO);

  }
}
