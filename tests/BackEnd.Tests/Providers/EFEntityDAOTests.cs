/*
 * Exercises CategoryDAO's select, insert, update and delete on the shop database that
 * ShopDatabase.Start prepares before each test's DAO is made. NameOf and Insert also go through
 * the DAO, so each test checks one operation by reading it back through another.
 */
using System.Linq;
using GarlaNia.DataSources.EntityDAO;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class EFEntityDAOTests
    {
    private readonly CategoryDAO fDAO;

    public EFEntityDAOTests ()
      {
      ShopDatabase.Start ();
      fDAO = new CategoryDAO ();
      }

    private string NameOf (long pId)
      {
      // SingleOrDefault gives null when no row has the id, which DeleteRemovesTheRow relies on.
      return fDAO.SelectOne (pId, null).Select (c => c.Name).SingleOrDefault ();
      }

    private long Insert (string pName)
      {
      var lCategory = new Category { Name = pName };
      fDAO.Insert (lCategory);
      return lCategory.Id;
      }

    [Fact]
    public void SelectSortsByTheDisplayColumn ()
      {
      string[] lSeeded = { "Tools", "Food", "Toys" };
      // Filtered to the seeded names, so rows that other tests insert don't upset the order check.
      Assert.Equal (new[] { "Food", "Tools", "Toys" }, fDAO.Select (new SelectArgs ()).Select (c => c.Name).Where (lSeeded.Contains));
      Assert.Equal ("Food", NameOf (2));
      }

    [Fact]
    public void InsertStoresTheEntityAndItsKey ()
      {
      Assert.Equal ("Books", NameOf (Insert ("Books")));
      }

    [Fact]
    public void UpdateWritesTheChangedEntity ()
      {
      long lId = Insert ("Pens");
      fDAO.Update (new Category { Id = lId, Name = "Ink" });
      Assert.Equal ("Ink", NameOf (lId));
      }

    [Fact]
    public void DeleteRemovesTheRow ()
      {
      long lId = Insert ("Old");
      fDAO.Delete (new Category { Id = lId });
      Assert.Null (NameOf (lId));
      }
    }
  }
