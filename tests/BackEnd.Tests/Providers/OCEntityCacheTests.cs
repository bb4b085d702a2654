/*
 * Checks the entity caches a PlayerDAO can use against TeamDataContext.Players, a static list the
 * tests add to directly, so those rows bypass the DAO. CachePlayerDAO swaps in a cache type given
 * as an open generic. CachesUntilTheDAOWrites checks that a query's answer stays fixed until the
 * DAO itself inserts, and the paging test checks that a cached page keeps its total row count.
 * Each test uses team ids of its own, so rows added by one never match another's query.
 */
using System;
using System.Linq;
using GarlaNia.DataSources.EntityCache;
using GarlaNia.DataSources.EntityDAO;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  // The two abstract shared caches as a user subclasses them, keeping entries for a minute.
  public class MinuteCachingSharedEntitiesCache<TEntity, TEntityDAO> : CachingSharedEntitiesCache<TEntity, TEntityDAO>
    where TEntity : class, new() where TEntityDAO : BaseEntityDAO<TEntity>
    {
    public MinuteCachingSharedEntitiesCache (BaseEntityDAO<TEntity> pEntityDAO) : base (pEntityDAO) { MaxEntryAge = 60000; }
    }

  public class MinuteAspNetCacheSharedEntitiesCache<TEntity, TEntityDAO> : AspNetCacheSharedEntitiesCache<TEntity, TEntityDAO>
    where TEntity : class, new() where TEntityDAO : BaseEntityDAO<TEntity>
    {
    public MinuteAspNetCacheSharedEntitiesCache (BaseEntityDAO<TEntity> pEntityDAO) : base (pEntityDAO) { MaxEntryAge = 60000; }
    }

  /// <summary>PlayerDAO with the entity cache it is given.</summary>
  public class CachePlayerDAO : PlayerDAO
    {
    private readonly Type fCacheType;
    public CachePlayerDAO (Type pCacheType) : base (new TeamDataContext ()) { fCacheType = pCacheType; }
    /// <summary>
    /// Passes the open generic type, such as MinuteCachingSharedEntitiesCache&lt;,&gt;, to
    /// CreateEntityCache in place of the DAO's default cache.
    /// </summary>
    protected override IEntityCache<Player> CreateDefaultEntityCache () { return CreateEntityCache (fCacheType); }
    }

  [Collection ("Providers")]
  public class OCEntityCacheTests
    {
    private static WhereClause OfTeam (int pTeamId)
      {
      return new WhereClause ("TeamId = @Team", new WhereClause.DbParameterData ("@Team", System.Data.DbType.Int32, TypeCode.Int32, 0, pTeamId));
      }

    private static string[] Names (PlayerDAO pDAO, int pTeamId)
      {
      return pDAO.Select (new SelectArgs (OfTeam (pTeamId))).Select (p => p.Name).ToArray ();
      }

    // A row written behind the DAO's back stays unseen until the DAO itself writes.
    private static void CachesUntilTheDAOWrites (PlayerDAO pDAO, int pTeamId)
      {
      // Ids pTeamId*10, +1 and +2 keep each team's rows apart: team 2 uses 20, 21 and 22.
      TeamDataContext.Players.Add (new Player { Id = pTeamId * 10, Name = "A", TeamId = pTeamId });
      Assert.Equal (new[] { "A" }, Names (pDAO, pTeamId));
      TeamDataContext.Players.Add (new Player { Id = pTeamId * 10 + 1, Name = "B", TeamId = pTeamId });
      Assert.Equal (new[] { "A" }, Names (pDAO, pTeamId));
      // The DAO's own insert is what lets the next select see B as well as C.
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
    public void CachingSharedEntitiesCacheConfiguredForItsEntityKeepsEntries ()
      {
      var lDAO = new CachePlayerDAO (typeof (MinuteCachingSharedEntitiesCache<,>));
      ((CachingSharedEntitiesCache<Player, CachePlayerDAO>)lDAO.GetEntityCache ()).ConfigureForEntity ();
      CachesUntilTheDAOWrites (lDAO, 5);
      }

    [Fact]
    public void SnapshotEntityCacheKeepsTheSelectedList ()
      {
      var lDAO = new SnapshotPlayerDAO (new TeamDataContext ());
      Assert.IsType<MemorySnapshotEntityCache<Player, SnapshotPlayerDAO>> (lDAO.GetEntityCache ());
      CachesUntilTheDAOWrites (lDAO, 3);
      }

    // Rows 0-1 of a team of 4: a row added behind the DAO's back shows the second select is a hit.
    [Fact]
    public void APagedSelectFromTheCacheKeepsItsTotalRowCount ()
      {
      int lTeamId = 10;
      // Three cache types, each with a new team id (11, 12, 13) and a new DAO, so no cache carries
      // over between rounds.
      foreach (Type lCacheType in new[] { typeof (MemorySnapshotEntityCache<,>), typeof (MinuteCachingSharedEntitiesCache<,>), typeof (MinuteAspNetCacheSharedEntitiesCache<,>) })
        {
        lTeamId++;
        for (int i = 0; i < 4; i++) TeamDataContext.Players.Add (new Player { Id = lTeamId * 10 + i, Name = "P" + i, TeamId = lTeamId });
        var lDAO = new CachePlayerDAO (lCacheType);
        for (int lSelect = 0; lSelect < 2; lSelect++)
          {
          // A new SelectArgs each round, because TotalRowCount is read back from it.
          var lArgs = new SelectArgs (OfTeam (lTeamId)) { StartRowIndex = 0, MaximumRows = 2 };
          Assert.Equal (new[] { "P0", "P1" }, lDAO.Select (lArgs).Select (p => p.Name));
          // Still 4 in the second round although a Late row now exists, so the count came from the
          // cache along with the page.
          Assert.Equal (4, lArgs.TotalRowCount);
          TeamDataContext.Players.Add (new Player { Id = lTeamId * 10 + 4 + lSelect, Name = "Late", TeamId = lTeamId });
          }
        }
      }
    }
  }
