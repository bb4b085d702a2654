using System;
using System.Text;
using System.Web.UI.Design;
using GarlaNia.DataSources;

namespace GarlaNia.DataSources.Designer
{
   /// <summary>
   /// The Designer class named by POCODataSource's DesignerAttribute. The POCO type is picked in
   /// the Properties window through POCOTypeNameTypeConverter, so this only renders the
   /// design-time summary.
   /// </summary>
   public class POCODataSourceDesigner : DataSourceDesigner
   {
      #region GetDesignTimeHtml Method
      /// <summary>
      /// Builds a placeholder that names the POCO type, like EntityDAODataSourceDesigner's summary.
      /// </summary>
      public override string GetDesignTimeHtml()
      {
         POCODataSource oDataSource = this.Component as POCODataSource;
         if (oDataSource == null)
            return base.GetDesignTimeHtml();

         StringBuilder oBuilder = new StringBuilder();
         oBuilder.Append("POCOType: ");
         if (String.IsNullOrEmpty(oDataSource.POCOTypeName))
            oBuilder.Append("<i>unknown - may be assigned programmatically</i>");
         else
            oBuilder.Append(oDataSource.POCOTypeName);
         return CreatePlaceHolderDesignTimeHtml(oBuilder.ToString());
      }
      #endregion
   }
}
