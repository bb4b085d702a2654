/*
 * Exercises PartDAO's select, insert, update and delete against the seeded parts, reading each
 * result back through SelectOne.
 */
using System.Linq;
using GarlaNia.DataSources.EntityDAO;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class LINQtoSQLEntityDAOTests
    {
    private readonly PartDAO fDAO = new PartDAO ();

    private Part One (int pId)
      {
      return fDAO.SelectOne (pId, null).SingleOrDefault ();
      }

    private int Insert (string pName)
      {
      var lPart = new Part { Name = pName, Stock = 1 };
      fDAO.Insert (lPart);
      return lPart.Id;
      }

    [Fact]
    public void SelectSortsAndPages ()
      {
      // Sorted by Stock descending, this skips one row and takes one, so Gear is expected to have
      // the second-highest stock.
      var lArgs = new SelectArgs { StartRowIndex = 1, MaximumRows = 1, SortExpression = "Stock DESC" };
      Assert.Equal ("Gear", fDAO.Select (lArgs).Single ().Name);
      Assert.Equal ("Bolt", One (2).Name);
      }

    [Fact]
    public void InsertStoresTheEntityAndItsKey ()
      {
      Assert.Equal ("Washer", One (Insert ("Washer")).Name);
      }

    [Fact]
    public void UpdateCopiesTheValuesIntoTheStoredRow ()
      {
      int lId = Insert ("Pin");
      // A null Stock in the update has to reach the stored row, rather than being skipped as an
      // unset value.
      fDAO.Update (new Part { Id = lId, Name = "Rivet", Stock = null });
      Part lPart = One (lId);
      Assert.Equal ("Rivet", lPart.Name);
      Assert.Null (lPart.Stock);
      }

    [Fact]
    public void DeleteRemovesTheRow ()
      {
      int lId = Insert ("Old");
      fDAO.Delete (new Part { Id = lId });
      Assert.Null (One (lId));
      lId = Insert ("Keep");
      // A delete that carries a Name value is expected to throw and leave the row in place.
      Assert.ThrowsAny<System.Exception> (() => fDAO.Delete (new Part { Id = lId, Name = "Keep" }));
      Assert.Equal ("Keep", One (lId).Name);
      }
    }
  }
