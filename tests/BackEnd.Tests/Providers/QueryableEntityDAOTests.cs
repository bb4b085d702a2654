/*
 * Exercises PlayerDAO directly over TeamDataContext's in-memory lists: a filtered select, a sorted
 * and paged select, a select built from a property name, and then insert, update and delete. Each
 * change is read back through One, which uses SelectOne with the player's key. The lists are
 * static, so each write test uses an Id of its own (10, 11 or 12).
 */
using System.Linq;
using GarlaNia.DataSources.EntityDAO;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class QueryableEntityDAOTests
    {
    /// <summary>
    /// xUnit makes a new class instance for each test, so every test gets its own DAO and context,
    /// but all of them write to the same static lists.
    /// </summary>
    private readonly PlayerDAO fDAO = new PlayerDAO (new TeamDataContext ());

    private Player One (int pId)
      {
      // SingleOrDefault yields null once no player has the Id, and DeleteRemovesTheEntity relies
      // on that.
      return fDAO.SelectOne (pId, null).SingleOrDefault ();
      }

    [Fact]
    public void SelectFiltersSortsAndPages ()
      {
      // Worked example: team 1 with Id below 4 matches seeded players 1, 2 and 3, and the expected
      // names are in alphabetical order, not in Id order (2, 3, 1).
      var lArgs = new SelectArgs (new WhereClause ("TeamId = @Team AND Id < @Id", Parameter ("@Team", 1), Parameter ("@Id", 4)));
      Assert.Equal (new[] { "Ann", "Bo", "Cy" }, fDAO.Select (lArgs).Select (p => p.Name));
      // Sorting by Number descending over seeded numbers 9, null and 4 and taking one row from row
      // 0 should give player 1, whose number is 9.
      lArgs = new SelectArgs { SortExpression = "Number DESC", StartRowIndex = 0, MaximumRows = 1 };
      Assert.Equal ("Cy", fDAO.Select (lArgs).Single ().Name);
      // A clause built on a property name writes the property as a token, "({Name}=@Name)".
      Assert.Equal (new[] { "Cy" }, fDAO.SelectUsingWhereClause (new WhereClause ("Name", "Cy", typeof (Player))).Select (p => p.Name));
      }

    private static WhereClause.DbParameterData Parameter (string pName, int pValue)
      {
      // Builds an Int32 parameter with the given name and value for the WhereClause above.
      return new WhereClause.DbParameterData (pName, System.Data.DbType.Int32, System.TypeCode.Int32, 0, pValue);
      }

    [Fact]
    public void InsertAddsTheEntity ()
      {
      fDAO.Insert (new Player { Id = 10, Name = "Di", TeamId = 1 });
      Assert.Equal ("Di", One (10).Name);
      }

    [Fact]
    public void UpdateCopiesTheValuesIntoTheStoredEntity ()
      {
      fDAO.Insert (new Player { Id = 11, Name = "Ed", Number = 1, TeamId = 1 });
      // Number goes from 1 to null, which shows that the update copies null values too, not only
      // set ones.
      fDAO.Update (new Player { Id = 11, Name = "Eddie", Number = null, TeamId = 1 });
      Assert.Equal ("Eddie", One (11).Name);
      Assert.Null (One (11).Number);
      }

    [Fact]
    public void DeleteRemovesTheEntity ()
      {
      fDAO.Insert (new Player { Id = 12, Name = "Flo", TeamId = 1 });
      // Only the Id is given; PlayerDAO.Delete finds the stored player by that key and removes it.
      fDAO.Delete (new Player { Id = 12 });
      Assert.Null (One (12));
      }
    }
  }
