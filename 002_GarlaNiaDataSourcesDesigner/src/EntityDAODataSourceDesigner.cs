/*
 * Shows an EntityDAODataSource on the web design surface as a summary box and runs the
 * ConfigurePEDSForm wizard when the control is configured. GetDesignTimeHtml builds one HTML
 * string from the entity type, an optional context type, the select method, each select parameter
 * and an optional Where clause. GetErrorDesignTimeHtml swaps in a friendlier message when a
 * GarlaNia.DataSources assembly cannot be found. Configure runs the wizard inside a designer
 * transaction through ConfigureDataSourceChangeCallback, and fInWizard keeps a second Configure
 * from starting while one is open.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GarlaNia.DataSources;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Web.UI.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GarlaNia.DataSources.Designer
{
   /// <summary>
   /// A Designer class for the EntityDAODataSource control that will handle the wizard interface
   /// </summary>
   public class EntityDAODataSourceDesigner : DataSourceDesigner
   {


      #region Constructors
      #endregion

      #region GetDesignTimeHtml Method
      public override string GetDesignTimeHtml()
      {
         // The cast uses "as", so a component of any other type gets the base rendering instead of
         // a null reference error.
         EntityDAODataSource oDataSource = this.Component as EntityDAODataSource;
         if (oDataSource == null)
            return base.GetDesignTimeHtml();

         StringBuilder oBuilder = new StringBuilder();

         oBuilder.Append("EntityType: ");

         if (String.IsNullOrEmpty(oDataSource.EntityTypeName))
            oBuilder.Append("<i>unknown - may be assigned programmatically</i>");
         else
            oBuilder.Append(oDataSource.EntityTypeName);

         oBuilder.Append("<br />");

         // This row appears only when a context type is set, so it adds its own line break and
         // leaves no empty row otherwise.
         if (!String.IsNullOrEmpty(oDataSource.DataContextTypeName))
         {
             oBuilder.Append("ContextType: ");
             oBuilder.Append(oDataSource.DataContextTypeName);
             oBuilder.Append("<br />");
         }
         
         oBuilder.Append("SelectMethod: ");
         if (String.IsNullOrEmpty(oDataSource.SelectMethod))
            oBuilder.Append("<i>unknown - assigned by the EntityDAO class</i>");
         else
            oBuilder.Append(oDataSource.SelectMethod);

         oBuilder.Append("<br />");
         oBuilder.Append("SelectParameters: ");

         if (oDataSource.SelectParameters.Count == 0)
         {
            oBuilder.Append("None");
         }
         else
         {
            // The flag puts ", " between entries but not before the first; two parameters A and B
            // give "A=..., B=...".
            bool bFirstParam = true;
            foreach (Parameter oParam in oDataSource.SelectParameters)
            {
               if (!bFirstParam)
                  oBuilder.Append(", ");
               bFirstParam = false;

               // The placeholder shows only a marker and skips the name and value formatting. The
               // flag is already cleared, so the next entry still gets its separator.
               if (oParam is SelectArgsPlaceHolderParameter)
               {
                  oBuilder.Append("<i>SelectArgs</i>");
                  continue;
               }
               SmartParameterData oSmart = new SmartParameterData(oParam);
               if (!String.IsNullOrEmpty(oParam.Name))
                  oBuilder.Append(oParam.Name);
               else
                  oBuilder.Append("<i>AutoName</i>");
               oBuilder.Append("=");
               // The source name and its parentheses are written only when a source is assigned,
               // giving name=source("value"). With no source, only name="value" or name= is
               // written.
               if (oSmart.SourceForValue != SourceForParameterValue.Unassigned)
               {
                  oBuilder.Append(oSmart.SourceForValueAsString);
                  oBuilder.Append("(");
               }
               // A value is written only when SmartParameterData names a value property; an empty
               // value then shows as "unassigned" rather than as empty quotes.
               string sValueName = oSmart.GetValuePropertyName();
               if (!String.IsNullOrEmpty(sValueName))
               {
                  if (String.IsNullOrEmpty(oSmart.Value))
                  {
                     oBuilder.Append("<i>unassigned</i>");
                  }
                  else
                  {
                     oBuilder.Append("\"");
                     oBuilder.Append(oSmart.Value);
                     oBuilder.Append("\"");
                  }
               }
               if (oSmart.SourceForValue != SourceForParameterValue.Unassigned)
               {
                  oBuilder.Append(")");
               }
            }
         }
         if (!string.IsNullOrEmpty(oDataSource.Where))
         {
            oBuilder.Append("<br />");
            oBuilder.Append("Where: ");
            oBuilder.Append(oDataSource.Where);
         }
         return CreatePlaceHolderDesignTimeHtml(oBuilder.ToString());
      }
      protected override string GetErrorDesignTimeHtml(Exception e)
      {
         // Only a missing assembly whose file name starts with "GarlaNia.DataSources" gets the
         // restart advice; every other error falls through to the base message.
         if (e is FileNotFoundException)
         {
            FileNotFoundException ex = (FileNotFoundException)e;
            if (ex.FileName.StartsWith("GarlaNia.DataSources"))
            {
               StringBuilder oBuilder = new StringBuilder();
               oBuilder.Append("The Designer could not locate the ");
               oBuilder.Append(ex.FileName);
               oBuilder.Append(" assembly.<br />This may be a temporary problem. Restart Visual Studio.<br />If that does not work, close all windows using design mode, restart Visual Studio, then Rebuild the Solution.");
               return CreatePlaceHolderDesignTimeHtml(oBuilder.ToString());
            }
         }
         return base.GetErrorDesignTimeHtml(e);
      }
      #endregion

      #region Private Members
      #endregion

      #region Configure Methods and Properties

      /// <summary>
      /// True while the wizard is open, so a nested Configure call returns at once.
      /// </summary>
      private bool fInWizard;

      public override bool CanConfigure
      {
         get
         {
            return true;
         }
      }

      public override void Configure()
      {
         if (fInWizard)
            return;
         fInWizard = true;
         try
         {
            // The callback's return value decides the transaction: true commits the wizard's
            // property changes, false cancels them. The finally block clears fInWizard even if
            // this call throws.
            InvokeTransactedChange(Component, new TransactedChangeCallback(ConfigureDataSourceChangeCallback), null, "Configure Data Source");
         }
         finally
         {
            fInWizard = false;
         }
      }

      private bool ConfigureDataSourceChangeCallback(object pContext)
      {
         try
         {
            // Data source events stay suppressed while the wizard edits properties, so the
            // designer raises one OnDataSourceChanged on OK. The finally block resumes them on
            // every path, including cancel and exceptions.
            this.SuppressDataSourceEvents();
            IServiceProvider oSite = this.Component.Site;
            ConfigurePEDSForm oWizard = new ConfigurePEDSForm((EntityDAODataSource)Component, oSite);
            if (EntityDAODataSourceDesigner.ShowDialog(oSite, oWizard) == DialogResult.OK)
            {
               this.OnDataSourceChanged(EventArgs.Empty);
               return true;
            }
            return false;
         }
         finally
         {
            this.ResumeDataSourceEvents();
         }

      }

      /// <summary>
      /// Uses the host's IUIService when the service provider supplies one. With no provider or no
      /// such service, it falls back to the form's own modal ShowDialog.
      /// </summary>
      public static System.Windows.Forms.DialogResult ShowDialog(IServiceProvider pServiceProvider, Form pForm)
      {

         if (pServiceProvider != null)
         {
            IUIService oUIService = (IUIService)pServiceProvider.GetService(typeof(IUIService));
            if (oUIService != null)
            {
               return oUIService.ShowDialog(pForm);
            }
         }
         return pForm.ShowDialog();

      }
      #endregion

   }

}
