using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.DynamicData;
using System.Web.UI;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.DynamicData.Providers;
using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.Descriptors
{
  /// <summary>
  /// Keeps a cache of EntityDescriptor objects while also serving 
  /// as a dictionary of EntityClasses to EntityDescriptors.
  /// </summary>
  public class EntityDescriptors : Dictionary<Type, BaseEntityDescriptor>
  {
    #region Properties
    /// <summary>Give this an event handler to create a new EntityDescriptor. If so, you
    /// are taking over the creation. If it returns null, it uses the standard method, 
    /// which handles SQL and POCO classes. </summary>
    public static EntityDescriptorFactory Factory { get; set; }
    #endregion


    #region Methods
    /// <summary>
    /// Instance lookup; on a miss the descriptor is created and stored in the static Cache, not
    /// necessarily in this instance.
    /// </summary>
    public BaseEntityDescriptor GetEntityDescriptor(Type pEntityType)
    {
      BaseEntityDescriptor lEntityDescriptor = null;
      // Locks as the writes to the static Cache do.
      lock (this)
        if (TryGetValue(pEntityType, out lEntityDescriptor))
          return lEntityDescriptor;

      return CreateEntityDescriptor(pEntityType);
    }
    /// <summary>Creates an EntityDescriptor for a specific class type and adds it to the EntityDescriptor cache.</summary>
    /// <param name="pEntityType">The class.</param>
    /// <returns>The created EntityDescriptor.</returns>
    public static BaseEntityDescriptor CreateEntityDescriptor(Type pEntityType)
    {
      BaseEntityDescriptor lEntityDescriptor = null;
      // A factory that returns null falls through to the built-in choice rather than failing.
      if (Factory != null)
        // see if a custom EntityDescriptor is wanted
        lEntityDescriptor = Factory(pEntityType);
      if (lEntityDescriptor == null)
      {
        // Create a custom EntityDescriptor based upon the kind of class we have
        object[] lCustomAttributes = Attribute.GetCustomAttributes(pEntityType, typeof(EntityDAOTypeAttribute), true);
        // Classes marked with EntityDAOTypeAttribute, including inherited ones, get the SQL
        // descriptor; all others are treated as POCOs.
        if (lCustomAttributes.Length > 0)
          lEntityDescriptor = new SQLEntityDescriptor(pEntityType);
        else
          lEntityDescriptor = new POCOEntityDescriptor(pEntityType);
      }
      return InitializeEntityDescriptor(lEntityDescriptor);
    }

    public static BaseEntityDescriptor InitializeEntityDescriptor(BaseEntityDescriptor pEntityDescriptor)
    {
      // Initialize must run before the column check, since Columns is filled by it.
      pEntityDescriptor.Initialize(pEntityDescriptor.EntityType);
      // A descriptor with no columns is rejected and never cached, so each later lookup retries
      // and throws again.
      if (pEntityDescriptor.Columns.Count == 0)
        throw new System.NotImplementedException("The class " + pEntityDescriptor.EntityType.FullName + " has not been setup correctly. It needs properties associated with columns to be assigned the ColumnDbInfoAttribute.");
      // Add to the cache.
      lock (Cache)
        Cache[pEntityDescriptor.EntityType] = pEntityDescriptor;

      return pEntityDescriptor;
    }

    /// <summary>Given a class type, create an EntityDescriptor if not already cached and return a ColumnDescriptor for a specific property.</summary>
    /// <param name="pEntityType">The class.</param>
    /// <param name="pPropertyName">The property</param>
    public ColumnDescriptor? GetColumnDescriptor(Type pEntityType, String pPropertyName)
    {
      BaseEntityDescriptor lEntityDescriptor = GetEntityDescriptor(pEntityType);
      return lEntityDescriptor.FindByPropertyName(pPropertyName);
    }

    /// <summary>Associates a POCODataContext with the MetaModel in EF 4.0 to provide
    /// proper support of Dynamic Data operations. Call this once on startup.</summary>
    public static void RegisterPOCODataContext(POCODataContext pDataContext)
    {
      POCOModelProvider.CreateForMetaModel(pDataContext);
    }
    #endregion

    #region Static Methods
    /// <summary>Retrieves an EntityDescriptor from the cache</summary>
    /// <param name="pEntityType"></param>
    /// <returns></returns>
    public static BaseEntityDescriptor GetCachedEntityDescriptor(Type pEntityType)
    {
      // Reads and writes of the shared cache lock on it; concurrent first-time lookups may each
      // build a descriptor, and the last one written wins.
      return Cache.GetEntityDescriptor(pEntityType);
    }

    /// <summary>Given a class type, create an EntityDescriptor if not already cached and return a ColumnDescriptor for a specific property.</summary>
    /// <param name="pEntityType">The class.</param>
    /// <param name="pPropertyName">The property</param>
    public static ColumnDescriptor? GetCachedColumnDescriptor(Type pEntityType, String pPropertyName)
    {
      return Cache.GetColumnDescriptor(pEntityType, pPropertyName);
    }

    /// <summary>Given a class type, create an EntityDescriptor if not already cached and return a ColumnDescriptor for a specific column.</summary>
    /// <param name="pEntityType">The class.</param>
    /// <param name="pColumnName">The column name in the database</param>
    public static ColumnDescriptor? FindByColumnName(Type pEntityType, String pColumnName)
    {
      BaseEntityDescriptor lEntityDescriptor = Cache.GetEntityDescriptor(pEntityType);
      return lEntityDescriptor.Columns.FindByColumnName(pColumnName);
    }

    
    #endregion

    #region Member Variables
    // The static cache to hold the descriptors between requests.
    private static EntityDescriptors Cache = new EntityDescriptors();
    #endregion

    #region Delegates
    public delegate BaseEntityDescriptor EntityDescriptorFactory(Type pEntityType);
    #endregion
  }
}
