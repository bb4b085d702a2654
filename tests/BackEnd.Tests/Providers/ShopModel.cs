/*
 * Entity Framework 4 object context and entity classes for the Shop model. The assembly attributes
 * tie Vendor and Category to the ShopModel conceptual types and declare their many-to-many
 * VendorCategory relationship. Property setters go through ShopEntity.Set, which reports the
 * change around the field write. VendorDAO and CategoryDAO are EF DAOs over the ShopEntities
 * context type.
 */
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.EntityDAO;

[assembly: EdmSchema]
[assembly: EdmRelationship ("ShopModel", "VendorCategory", "Vendor", RelationshipMultiplicity.Many, typeof (BackEnd.Tests.Providers.Vendor), "Category", RelationshipMultiplicity.Many, typeof (BackEnd.Tests.Providers.Category))]

namespace BackEnd.Tests.Providers
  {
  // The Entity Framework 4 model a user's .edmx would generate: Shop.csdl/ssdl/msl and these classes.
  // As there, the model's namespace (ShopModel) is not the classes' own.
  public class ShopEntities : ObjectContext
    {
    /// <summary>
    /// Takes its connection string from ShopDatabase and names its default container ShopEntities.
    /// </summary>
    public ShopEntities () : base (ShopDatabase.EntityConnectionString, "ShopEntities") { }
    /// <summary>
    /// CreateObjectSet runs on each access and returns a set over this context.
    /// </summary>
    public ObjectSet<Vendor> Vendors { get { return CreateObjectSet<Vendor> (); } }
    public ObjectSet<Category> Categories { get { return CreateObjectSet<Category> (); } }
    }

  public abstract class ShopEntity : EntityObject
    {
    /// <summary>
    /// CallerMemberName fills pName with the calling property's name, for example Name from the
    /// Name setter. Changing is reported before the field is written and Changed after it.
    /// </summary>
    protected void Set<T> (ref T pField, T pValue, [CallerMemberName] string pName = null)
      {
      ReportPropertyChanging (pName);
      pField = pValue;
      ReportPropertyChanged (pName);
      }
    }

  [EntityDAOType (typeof (VendorDAO)), TableName ("Vendors")]
  [EdmEntityType (NamespaceName = "ShopModel", Name = "Vendor")]
  public class Vendor : ShopEntity, IEFAdditionalChanges
    {
    /// <summary>
    /// Holds extra changes for the vendor beyond its scalar values. The rules tests add a
    /// ManyToManyEFAdditionalChanges here, and VendorDAO.Update rejects it when its property is not
    /// a relationship.
    /// </summary>
    public List<BaseEFAdditionalChanges> AdditionalChanges { get; } = new List<BaseEFAdditionalChanges> ();
    private long fId;
    private string fName;
    /// <summary>
    /// Id is the entity key and may not be null; the database generates it.
    /// </summary>
    [EdmScalarProperty (EntityKeyProperty = true, IsNullable = false)]
    public long Id { get { return fId; } set { Set (ref fId, value); } }
    [EdmScalarProperty (IsNullable = false)]
    public string Name { get { return fName; } set { Set (ref fName, value); } }
    [EdmRelationshipNavigationProperty ("ShopModel", "VendorCategory", "Category")]
    public EntityCollection<Category> Categories
      {
      // The relationship name is qualified with ShopModel and the target role is Category,
      // matching the assembly-level EdmRelationship.
      get { return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Category> ("ShopModel.VendorCategory", "Category"); }
      }
    }

  /// <summary>
  /// DisplayColumn shows and sorts categories by Name.
  /// </summary>
  [EntityDAOType (typeof (CategoryDAO)), TableName ("Categories"), DisplayColumn ("Name", "Name")]
  [EdmEntityType (NamespaceName = "ShopModel", Name = "Category")]
  public class Category : ShopEntity
    {
    private long fId;
    private string fName;
    [EdmScalarProperty (EntityKeyProperty = true, IsNullable = false)]
    public long Id { get { return fId; } set { Set (ref fId, value); } }
    [EdmScalarProperty (IsNullable = true)]
    public string Name { get { return fName; } set { Set (ref fName, value); } }
    }
  
  public class VendorDAO : EFEntityDAO<Vendor>
    {
    /// <summary>
    /// The DAO is given the context type, not an instance.
    /// </summary>
    public VendorDAO () : base (typeof (ShopEntities)) { }
    }

  public class CategoryDAO : EFEntityDAO<Category>
    {
    public CategoryDAO () : base (typeof (ShopEntities)) { }
    }
  }
