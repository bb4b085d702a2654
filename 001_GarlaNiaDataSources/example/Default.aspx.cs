using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GarlaNia.DataSources.Example {
  /// <summary>
  /// The example's page; it shows the EntityDAODataSource's DataChanging and DataChanged events.
  /// </summary>
  public class DefaultPage : Page {
    protected Label Message;

    /// <summary>
    /// Before a change: a product without a name is refused by cancelling the change.
    /// </summary>
    protected void ProductsSource_DataChanging (object sender, DataChangingEventArgs e) {
      Product lProduct = (Product)e.Entity;
      if (e.Operation != DataSourceOperation.Delete && String.IsNullOrEmpty (lProduct.Name)) {
        e.Cancel = true;
        Message.Text = "A product needs a name; nothing was saved.";
      }
    }

    /// <summary>
    /// After a change: reports what was done, or the error, which is then handled here.
    /// </summary>
    protected void ProductsSource_DataChanged (object sender, DataChangedEventArgs e) {
      Product lProduct = (Product)e.Entity;
      if (e.Exception != null) {
        Message.Text = Server.HtmlEncode (e.Operation + " failed: " + (e.Exception.InnerException ?? e.Exception).Message);
        e.ExceptionHandled = true;
      } else {
        Message.Text = Server.HtmlEncode (e.Operation + " done: " + lProduct.Name);
      }
    }
  }
}
