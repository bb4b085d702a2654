using System.Linq;
using GarlaNia.DataSources.EntityCache;
using GarlaNia.DataSources.EntityDAO;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class OCEntityCacheTests
    {
    private static string[] Names (PlayerDAO pDAO, int pTeamId)
      {
      var lWhere = new WhereClause ("TeamId = @Team", new WhereClause.DbParameterData ("@Team", System.Data.DbType.Int32, System.TypeCode.Int32, 0, pTeamId));
      return pDAO.Select (new SelectArgs (lWhere)).Select (p => p.Name).ToArray ();
      }

    // A row written behind the DAO's back stays unseen until the DAO itself writes.
    private static void CachesUntilTheDAOWrites (PlayerDAO pDAO, int pTeamId)
      {
      TeamDataContext.Players.Add (new Player { Id = pTeamId * 10, Name = "A", TeamId = pTeamId });
      Assert.Equal (new[] { "A" }, Names (pDAO, pTeamId));
      TeamDataContext.Players.Add (new Player { Id = pTeamId * 10 + 1, Name = "B", TeamId = pTeamId });
      Assert.Equal (new[] { "A" }, Names (pDAO, pTeamId));
      pDAO.Insert (new Player { Id = pTeamId * 10 + 2, Name = "C", TeamId = pTeamId });
      Assert.Equal (new[] { "A", "B", "C" }, Names (pDAO, pTeamId));
      }

    [Fact]
    public void SharedEntitiesCacheKeepsQueriesAndEntitiesInMemoryCache ()
      {
      var lDAO = new PlayerDAO (new TeamDataContext ());
      Assert.IsType<MemorySharedEntitiesCache<Player, PlayerDAO>> (lDAO.GetEntityCache ());
      CachesUntilTheDAOWrites (lDAO, 2);
      }

    [Fact]
    public void SnapshotEntityCacheKeepsTheSelectedList ()
      {
      var lDAO = new SnapshotPlayerDAO (new TeamDataContext ());
      Assert.IsType<MemorySnapshotEntityCache<Player, SnapshotPlayerDAO>> (lDAO.GetEntityCache ());
      CachesUntilTheDAOWrites (lDAO, 3);
      }
    }
  }
