/*
 * Registers a POCODataContext for Contact with the entity descriptors, then hands its
 * ModelProvider to a Dynamic Data MetaModel and checks the table the model builds from it. The
 * checks cover the column names, a maximum length, the primary key and which column providers are
 * read-only.
 */
using System.Linq;
using System.Web.DynamicData;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.DynamicData.Providers;
using Xunit;

namespace BackEnd.Tests.Providers
  {
  [Collection ("Providers")]
  public class POCOModelProviderTests
    {
    [Fact]
    public void RegisteredPOCODataContextGivesTheMetaModelItsPOCOTables ()
      {
      var lContext = new POCODataContext (typeof (Contact));
      EntityDescriptors.RegisterPOCODataContext (lContext);
      var lModel = new MetaModel ();
      lModel.RegisterContext (lContext.ModelProvider);

      // The table is found by its entity name together with the context type, which here is
      // POCODataContext itself.
      MetaTable lTable = lModel.GetTable ("Contact", typeof (POCODataContext));
      Assert.Equal (new[] { "Born", "Code", "Id", "Name" }, lTable.Columns.Select (c => c.Name).OrderBy (n => n));
      Assert.Equal (30, lTable.GetColumn ("Name").MaxLength);
      Assert.Equal ("", lTable.GetColumn ("Id").SortExpression);
      Assert.False (lTable.HasPrimaryKey);
      Assert.True (((POCOEntityColumnProvider)lTable.GetColumn ("Code").Provider).IsReadOnly);
      Assert.False (((POCOEntityColumnProvider)lTable.GetColumn ("Born").Provider).IsReadOnly);
      // Assert.Same shows that CreateContext hands back the registered instance rather than a new
      // context, so the model works over the context that was registered.
      Assert.Same (lContext, lContext.ModelProvider.CreateContext ());
      }
    }
  }
