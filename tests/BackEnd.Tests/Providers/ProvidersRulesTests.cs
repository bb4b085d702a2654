/*
 * Checks rules that the data-source providers enforce. EF entity descriptors take keys,
 * generation, lengths and nullability from the Shop model that ShopDatabase.Start sets up, and a
 * TableName that matches no store table is reported together with the entity's type name. A
 * QueryableEntityDAO fails when its context is of the wrong kind or gives no table. A many-to-many
 * change fails, naming its property in brackets, when that property is not a relationship.
 */
using System;
using System.Data.Metadata.Edm;
using System.Linq;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.EntityDAO;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class ProvidersRulesTests
    {
    [Fact]
    public void EFDescriptorsTakeKeysGenerationLengthsAndNullabilityFromTheModel ()
      {
      // Start does its work only on the first call in a process, so each test that needs the Shop
      // model calls it.
      ShopDatabase.Start ();
      var lVendor = (EFEntityDescriptor)EntityDescriptors.GetCachedEntityDescriptor (typeof (Vendor));
      ColumnDescriptor lId = lVendor.FindByPropertyName ("Id").Value, lName = lVendor.FindByPropertyName ("Name").Value;
      Assert.True (lId.IsPrimaryKey && lId.IsDbGenerated);
      // The expected 40 is the length that ShopDatabase.Create gives Vendors.Name (nvarchar(40)
      // NOT NULL), and the next assertion matches its NOT NULL.
      Assert.Equal (40, lName.MaxLength);
      Assert.False (lName.IsNullable || lName.IsDbGenerated);
      Assert.True (lName.IsSortable);
      // Category.Name is declared with IsNullable = true in ShopModel, unlike Vendor.Name.
      Assert.True (EntityDescriptors.GetCachedEntityDescriptor (typeof (Category)).FindByPropertyName ("Name").Value.IsNullable);

      // A TableName that names no table of the store model is reported with the entity.
      using (var lContext = new ShopEntities ())
        {
        // The Category type from the conceptual model is paired below with a class whose
        // TableName, Kategories, matches no table.
        EntityType lType = lContext.MetadataWorkspace.GetItem<EntityType> ("ShopModel.Category", DataSpace.CSpace);
        var lError = Assert.Throws<ArgumentException> (() => EFDataContextDescriptors.CreateEntityDescriptor (typeof (MisnamedCategory), lType, lContext));
        Assert.Contains (typeof (MisnamedCategory).FullName, lError.Message);
        }
      }

    /// <summary>
    /// The class carries only the attribute, because the mismatched table name is all the
    /// descriptor build is meant to reject.
    /// </summary>
    [TableName ("Kategories")]
    private class MisnamedCategory { }

    /// <summary>
    /// Returns null for every entity type, so a DAO over this context has no table to query.
    /// </summary>
    private class NoTablesContext : BaseDAOStyleDataContext
      {
      public override IQueryable GetQueryableTable (Type pEntityType, string pTableName) { return null; }
      }

    [Fact]
    public void QueryableDAOsNeedAContextThatGivesTheirTable ()
      {
      // A context that is not a data context at all, here a plain object, fails on Select with
      // NotSupportedException.
      Assert.Throws<NotSupportedException> (() => new PlayerDAO (new object ()).Select (new SelectArgs ()));
      // Assert.Throws needs the exact type Exception here, and its message must carry Player's
      // full type name.
      var lError = Assert.Throws<Exception> (() => new PlayerDAO (new NoTablesContext ()).Select (new SelectArgs ()));
      Assert.Contains (typeof (Player).FullName, lError.Message);
      }

    [Fact]
    public void ManyToManyChangeNeedsARelationshipProperty ()
      {
      ShopDatabase.Start ();
      // Categorys is not a property of Vendor, and Name is a scalar property rather than a
      // relationship, so both must be rejected with the name in brackets.
      foreach (string lProperty in new[] { "Categorys", "Name" })
        {
        // A new vendor is built on each pass so that the change added in the previous pass is not
        // still in AdditionalChanges.
        var lVendor = new Vendor { Id = 1, Name = "Acme Ltd" };
        var lChanges = new ManyToManyEFAdditionalChanges ("Categories", lProperty);
        lChanges.AddToRelationship (new Category { Id = 3 });
        lVendor.AdditionalChanges.Add (lChanges);
        Assert.Contains ("[" + lProperty + "]", Assert.Throws<Exception> (() => new VendorDAO ().Update (lVendor)).Message);
        }
      }
    }
  }
