/*
 * Drives an EntityDAODataSource the way a bound control would. View builds a new page and source
 * on every call and takes it through OnInit and the page's LoadComplete. It then returns the
 * default view, whose operations go through PlayerDAO into TeamDataContext's static lists. The
 * test inserts two players, updates one of them and selects with a sort, so each call sees what
 * the earlier ones wrote.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using GarlaNia.DataSources;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class QueryableEntityDAODataSourceTests
    {
    /// <summary>
    /// The page's EntityDAODataSource for Players, taken through its OnInit and the page's LoadComplete.
    /// </summary>
    private static DataSourceView View ()
      {
      var lPage = new Page ();
      // The Where clause limits the view to TeamId 4, which no seeded player has, so selects see
      // only the players this test inserts.
      var lSource = new EntityDAODataSource { ID = "PlayersSource", DataContextType = typeof (TeamDataContext), EntityType = typeof (Player), Where = "TeamId = 4" };
      lPage.Controls.Add (lSource);
      // OnInit and OnLoadComplete are protected, so they are invoked through reflection in page
      // life-cycle order: the control is initialised first, then the page finishes loading.
      typeof (Control).GetMethod ("OnInit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke (lSource, new object[] { EventArgs.Empty });
      typeof (Page).GetMethod ("OnLoadComplete", BindingFlags.Instance | BindingFlags.NonPublic).Invoke (lPage, new object[] { EventArgs.Empty });
      return ((IDataSource)lSource).GetView ("DefaultView");
      }

    [Fact]
    public void BoundControlsSelectInsertAndUpdateThroughThePlayerDAO ()
      {
      // Each operation must end without an exception; returning true tells the view that the
      // callback handled the outcome.
      DataSourceViewOperationCallback lCheck = (n, e) => { Assert.Null (e); return true; };
      View ().Insert (new OrderedDictionary { { "Id", "40" }, { "Name", "Al" }, { "TeamId", "4" } }, lCheck);
      View ().Insert (new OrderedDictionary { { "Id", "41" }, { "Name", "Cy" }, { "TeamId", "4" } }, lCheck);
      // The keys pick player 40, the new values are given as strings, and the old values are left
      // empty.
      View ().Update (new OrderedDictionary { { "Id", "40" } }, new OrderedDictionary { { "Name", "Zack" }, { "Number", "44" }, { "TeamId", "4" } }, new OrderedDictionary (), lCheck);
      // The string 44 arrives as the integer 44 on the stored player in the shared list, which
      // shows that the update reached the list.
      Assert.Equal (44, TeamDataContext.Players.Single (p => p.Id == 40).Number);

      // Sorting by Name descending puts the renamed player 40 before player 41, which gives the
      // expected order of the two names.
      var lArguments = new DataSourceSelectArguments ("Name DESC");
      string lNames = null;
      View ().Select (lArguments, pData => lNames = string.Join (",", pData.Cast<Player> ().Select (p => p.Name)));
      Assert.Equal ("Zack,Cy", lNames);
      }
    }
  }
