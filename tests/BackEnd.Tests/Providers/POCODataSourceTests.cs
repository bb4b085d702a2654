using System.Web.UI;
using System.Web.UI.WebControls;
using GarlaNia.DataSources;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.Descriptors;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class POCODataSourceTests
    {
    [Fact]
    public void BoundControlGetsTheInstanceFromCreatePOCOInstance ()
      {
      // BoundControlGetsTheInstanceFromCreatePOCOInstance, POCOTypeNameSurvivesPostback and
      // WithoutAHandlerTheTypesConstructorMakesTheInstance check how a POCODataSource provides its
      // single instance: from the CreatePOCOInstance handler when one is set, or else from the
      // type's own constructor. They also check that its POCO type is kept across a postback
      // through view state.
      var lPage = new Page ();
      var lSource = new POCODataSource { ID = "ContactSource" };
      var lContact = new Contact { Name = "Zed" };
      lSource.CreatePOCOInstance += (s, e) => e.POCOInstance = lContact;
      var lView = new DetailsView { DataSourceID = "ContactSource" };
      lPage.Controls.Add (lSource);
      lPage.Controls.Add (lView);

      // DataBind makes the DetailsView find the source by its ID among the page's controls and ask
      // it for data.
      lView.DataBind ();

      Assert.Same (lContact, lView.DataItem);
      Assert.Equal (typeof (Contact), lSource.POCOType);
      }

    /// <summary>
    /// Calls what the page calls when it saves the control's view state and loads it on the postback.
    /// </summary>
    private class PagePOCODataSource : POCODataSource
      {
      /// <summary>
      /// TrackViewState must come before setting POCOType, or ASP.NET does not mark the change to
      /// be saved in view state.
      /// </summary>
      public object Save () { TrackViewState (); POCOType = typeof (Contact); return SaveViewState (); }
      public void Load (object pState) { TrackViewState (); LoadViewState (pState); }
      }

    [Fact]
    public void POCOTypeNameSurvivesPostback ()
      {
      object lState = new PagePOCODataSource ().Save ();
      var lPostBack = new PagePOCODataSource ();
      lPostBack.Load (lState);

      Assert.Equal (typeof (Contact).AssemblyQualifiedName, lPostBack.POCOTypeName);
      }

    [Fact]
    public void WithoutAHandlerTheTypesConstructorMakesTheInstance ()
      {
      var lSource = new POCODataSource (typeof (Contact));
      Assert.IsType<Contact> (lSource.POCOInstance);
      // A second read returns the same instance rather than constructing a new one.
      Assert.Same (lSource.POCOInstance, lSource.POCOInstance);
      }
    }
  }
