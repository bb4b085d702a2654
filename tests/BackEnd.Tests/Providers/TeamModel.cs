/*
 * An in-memory data context for the DAO tests. The static Teams and Players lists are shared by
 * every TeamDataContext and every test, and GetQueryableTable serves them as queryables. Player
 * and Team describe their keys, types and association through attributes. PlayerDAO writes
 * straight into the Players list, finding the stored entity by primary key through the library's
 * query. SnapshotPlayerDAO differs only in its cache, and TeamDAO refuses all writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.EntityDAO;

namespace BackEnd.Tests.Providers
  {
  // A data context over lists in memory, its entities and their DAO, as a user writes them.
  public class TeamDataContext : BaseDAOStyleDataContext
    {
    /// <summary>
    /// These lists are static, so changes made by one test remain visible to later tests in the
    /// same run.
    /// </summary>
    public static readonly List<Team> Teams = new List<Team> { new Team { Id = 1, Name = "Reds" } };
    public static readonly List<Player> Players = new List<Player>
      {
      new Player { Id = 1, Name = "Cy", Number = 9, TeamId = 1 },
      new Player { Id = 2, Name = "Ann", Number = null, TeamId = 1 },
      new Player { Id = 3, Name = "Bo", Number = 4, TeamId = 1 }
      };

    /// <summary>
    /// Tells the base class which entity types this context serves.
    /// </summary>
    public TeamDataContext () : base (typeof (Player), typeof (Team)) { }

    public override IQueryable GetQueryableTable (Type pEntityType, string pTableName)
      {
      // The table name is ignored: Team gets the Teams list, and any other type gets the Players
      // list.
      return pEntityType == typeof (Team) ? (IQueryable)Teams.AsQueryable () : Players.AsQueryable ();
      }
    }

  [EntityDAOType (typeof (PlayerDAO)), TableName ("Players"), DisplayColumn ("Name", "Name")]
  public class Player
    {
    [ColumnDbInfo (IsPrimaryKey = true, DbType = System.Data.DbType.Int32)]
    public int Id { get; set; }
    [ColumnDbInfo (DbType = System.Data.DbType.String, MaxLength = 20)]
    public string Name { get; set; }
    [ColumnDbInfo (DbType = System.Data.DbType.Int32, IsNullable = true)]
    public int? Number { get; set; }
    [ColumnDbInfo (DbType = System.Data.DbType.Int32)]
    public int TeamId { get; set; }
    /// <summary>
    /// Links this player's TeamId to Team.Id. The getter searches the list, so a player whose team
    /// is not listed, such as team 4, gets null.
    /// </summary>
    [AssociationDbInfo ("TeamId", "Id")]
    public Team Team { get { return TeamDataContext.Teams.Find (t => t.Id == TeamId); } }
    }

  [EntityDAOType (typeof (TeamDAO)), TableName ("Teams")]
  public class Team
    {
    [ColumnDbInfo (IsPrimaryKey = true, DbType = System.Data.DbType.Int32)]
    public int Id { get; set; }
    [ColumnDbInfo (DbType = System.Data.DbType.String)]
    public string Name { get; set; }
    /// <summary>
    /// The reverse link: every player whose TeamId equals this team's Id.
    /// </summary>
    [AssociationDbInfo ("Id", "TeamId")]
    public IEnumerable<Player> Players { get { return TeamDataContext.Players.Where (p => p.TeamId == Id); } }
    }

  /// <summary>
  /// Writes to the lists; selects through the library's queries.
  /// </summary>
  public class PlayerDAO : QueryableEntityDAO<Player>
    {
    public PlayerDAO (object pDataContext) : base (pDataContext) { }

    private Player Stored (Player pPlayer)
      {
      // Narrows the whole Players query to the row with the given player's key. Single throws when
      // no row matches, so updating or deleting an unknown Id fails.
      return ApplyPrimaryKeysToQuery (GetQueryable (), pPlayer).Cast<Player> ().Single ();
      }

    /// <summary>
    /// Adds the given instance itself, so later changes to that object show up in the list.
    /// </summary>
    protected override void ExecuteInsertCommand (Player pPlayer) { TeamDataContext.Players.Add (pPlayer); }
    /// <summary>
    /// Copies the incoming values into the stored instance rather than replacing it, and passes
    /// whatever CopyEntity returns to ReportFieldValidationErrors.
    /// </summary>
    protected override void ExecuteUpdateCommand (Player pPlayer) { ReportFieldValidationErrors (CopyEntity (Stored (pPlayer), pPlayer)); }
    /// <summary>
    /// Removes the stored instance found by key, because the argument may be another object that
    /// only carries the Id.
    /// </summary>
    protected override void ExecuteDeleteCommand (Player pPlayer) { TeamDataContext.Players.Remove (Stored (pPlayer)); }
    }

  /// <summary>
  /// The same DAO, caching its selects as snapshots instead of shared entities.
  /// </summary>
  public class SnapshotPlayerDAO : PlayerDAO
    {
    public SnapshotPlayerDAO (object pDataContext) : base (pDataContext) { }
    /// <summary>
    /// Replaces the default cache with a snapshot cache; everything else is inherited from
    /// PlayerDAO.
    /// </summary>
    protected override GarlaNia.DataSources.EntityCache.IEntityCache<Player> CreateDefaultEntityCache () { return CreateSnapshotEntityCache (); }
    }

  public class TeamDAO : QueryableEntityDAO<Team>
    {
    public TeamDAO (object pDataContext) : base (pDataContext) { }
    /// <summary>
    /// Teams are read-only, so every write throws NotSupportedException.
    /// </summary>
    protected override void ExecuteInsertCommand (Team pTeam) { throw new NotSupportedException (); }
    protected override void ExecuteUpdateCommand (Team pTeam) { throw new NotSupportedException (); }
    protected override void ExecuteDeleteCommand (Team pTeam) { throw new NotSupportedException (); }
    }
  }
