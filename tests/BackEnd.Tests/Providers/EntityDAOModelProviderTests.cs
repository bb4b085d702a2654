/*
 * Registers TeamDataContext with a Dynamic Data MetaModel through EntityDAOModelProvider, then
 * checks the tables, keys, columns and associations the model reports for Player and Team. At the
 * end it builds a POCOEntityAssociationProvider by hand to check a one-way association.
 */
using System.Linq;
using System.Web.DynamicData;
using System.Web.DynamicData.ModelProviders;
using GarlaNia.DataSources.DynamicData.Providers;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class EntityDAOModelProviderTests
    {
    [Fact]
    public void MetaModelGetsTheDescribedTablesColumnsAndAssociations ()
      {
      var lModel = new MetaModel ();
      lModel.RegisterContext (EntityDAOModelProvider.CreateForMetaModel (typeof (TeamDataContext)));

      MetaTable lPlayers = lModel.GetTable ("Player");
      Assert.Equal (new[] { "Id" }, lPlayers.PrimaryKeyColumns.Select (c => c.Name));
      MetaColumn lName = lPlayers.GetColumn ("Name");
      Assert.Equal (20, lName.MaxLength);
      Assert.Equal ("Name", lName.SortExpression);
      Assert.True (lName.IsRequired);
      Assert.False (lPlayers.GetColumn ("Number").IsRequired);
      // Team's Name is expected to have an empty sort expression, unlike Player's Name, which
      // sorts by itself.
      Assert.Equal ("", lModel.GetTable ("Team").GetColumn ("Name").SortExpression);

      // Mono's MetaForeignKeyColumn leaves ParentTable and ForeignKeyNames unset; its provider has them.
      AssociationProvider lTeam = Assert.IsType<MetaForeignKeyColumn> (lPlayers.GetColumn ("Team")).Provider.Association;
      Assert.Equal (AssociationDirection.ManyToOne, lTeam.Direction);
      Assert.Equal ("Team", lTeam.ToTable.Name);
      Assert.Equal (new[] { "TeamId" }, lTeam.ForeignKeyNames);
      Assert.True (lPlayers.GetColumn ("TeamId").IsForeignKeyComponent);
      Assert.Equal ("Player", ((MetaChildrenColumn)lModel.GetTable ("Team").GetColumn ("Players")).ChildTable.Name);
      // Looking the table up with the context type returns the same MetaTable instance as the
      // plain lookup.
      Assert.Same (lPlayers, lModel.GetTable ("Player", typeof (TeamDataContext)));

      // An empty other key names no column on the other side: the association links the table.
      var lOneWay = new POCOEntityAssociationProvider ("OneWay", "TeamId", "", (POCOEntityColumnProvider)lPlayers.GetColumn ("Team").Provider);
      // Initialize must run before ToTable is read. Even with an empty other key, Team is still
      // found as the target table.
      lOneWay.Initialize ();
      Assert.Equal ("Team", lOneWay.ToTable.Name);
      }
    }
  }
