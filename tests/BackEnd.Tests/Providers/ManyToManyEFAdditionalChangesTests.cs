/*
 * Checks that VendorDAO.Update applies a ManyToManyEFAdditionalChanges to the vendor's Categories,
 * adding and removing rows of the join table. The result is read through a new ShopEntities
 * context.
 */
using System.Linq;
using GarlaNia.DataSources.EntityDAO;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class ManyToManyEFAdditionalChangesTests
    {
    [Fact]
    public void UpdateAddsAndRemovesLinksOfTheJoinTable ()
      {
      ShopDatabase.Start ();
      // The vendor as the page posts it back: its row, its current link to Tools, and the changes.
      var lVendor = new Vendor { Id = 1, Name = "Acme Ltd" };
      lVendor.Categories.Add (new Category { Id = 1 });
      var lChanges = new ManyToManyEFAdditionalChanges ("Categories", "Categories");
      lChanges.AddToRelationship (new Category { Id = 2 });
      lChanges.RemoveFromRelationship (new Category { Id = 1 });
      lVendor.AdditionalChanges.Add (lChanges);

      // Category 2 is added and category 1, the current link, is removed, so afterwards only 2 is
      // linked.
      new VendorDAO ().Update (lVendor);

      using (var lContext = new ShopEntities ())
        {
        Vendor lStored = lContext.Vendors.Include ("Categories").Single (v => v.Id == 1);
        Assert.Equal ("Acme Ltd", lStored.Name);
        Assert.Equal (new long[] { 2 }, lStored.Categories.Select (c => c.Id).ToArray ());
        }
      }
    }
  }
