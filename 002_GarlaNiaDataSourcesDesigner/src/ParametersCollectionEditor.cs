/*
 * Edits a web Parameter collection in the standard collection editor, with a fixed list of
 * parameter types that adds SelectArgsPlaceHolderParameter to the usual ones. fTypes holds that
 * list. Both overrides that read it fill it in first if it is still null, so they work whenever
 * the base class calls them. GetDisplayText labels each list entry as "TypeName:
 * name=source("value")".
 */
using System;
using System.Windows.Forms;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Web.UI.Design;
using GarlaNia.DataSources;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System.Web.DynamicData;
using System.Text;

namespace GarlaNia.DataSources.Designer
{
   /// <summary>
   /// This presents the standard Collection Edit UI with a different set of types.
   /// This is similar to ArgumentsCollectionEditor included in Microsoft's DAOWizard 
   /// Implementation.
   /// </summary>
   public class ParametersCollectionEditor : CollectionEditor
   {
      #region Constructors

      public ParametersCollectionEditor(Type pType)
         : base(pType)
      {
         // The base editor calls the CreateNewItemTypes and CreateCollectionItemType overrides,
         // which read fTypes. Mono's CollectionEditor calls them from its own constructor, before
         // this body runs, so they fill the types in themselves when they are still missing.
         FillInTypes();
      }
      #endregion

      #region Protected Members
      /// <summary>
      /// The order matters: the first entry, Parameter, is used as the collection's item type.
      /// </summary>
      protected Type[] fTypes;
      #endregion

      #region Methods

      protected void FillInTypes()
      {
         fTypes = new Type[] {
                        typeof(Parameter),
                        typeof(ControlParameter),
                        typeof(DynamicControlParameter),
                        typeof(QueryStringParameter),
                        typeof(DynamicQueryStringParameter),
                        typeof(CookieParameter),
                        typeof(FormParameter),
                        typeof(ProfileParameter),
                        typeof(SessionParameter),
                        typeof(SelectArgsPlaceHolderParameter)
                    };
      }
      protected override Type[] CreateNewItemTypes()
      {
         if (fTypes == null)
            FillInTypes();
         return fTypes;
      }
      protected override Type CreateCollectionItemType()
      {
         if (fTypes == null)
            FillInTypes();
         // Parameter is the item type the editor reports for the collection.
         return fTypes[0];
      }
      protected override CollectionForm CreateCollectionForm()
      {
         CollectionForm oForm = base.CreateCollectionForm();
         oForm.Text = "Parameters Collection Editor";

         return oForm;
      }
      protected override string GetDisplayText(object pValue)
      {
         StringBuilder oBuilder = new StringBuilder();

         // Items must be Parameter objects; any other object makes this cast throw.
         Parameter oParam = (Parameter)pValue;

         // Note this type first
         oBuilder.Append(pValue.GetType().Name);
         // Gives labels such as "ControlParameter: Id=..." so entries of different types can be
         // told apart in the list.
         oBuilder.Append(": ");

         SmartParameterData oSmart = new SmartParameterData(oParam);
         if (!String.IsNullOrEmpty(oParam.Name))
            oBuilder.Append(oParam.Name);
         else
            oBuilder.Append("[Name unassigned]");
         oBuilder.Append("=");

         // This matches the design-time summary but uses square brackets instead of italics,
         // because list entries are plain text, not HTML.
         if (oSmart.SourceForValue != SourceForParameterValue.Unassigned)
         {
            oBuilder.Append(oSmart.SourceForValueAsString);
            oBuilder.Append("(");
         }

         string sValueName = oSmart.GetValuePropertyName();
         if (!String.IsNullOrEmpty(sValueName))
         {
            // A value property that is empty shows "[unassigned]". A parameter type with no value
            // property writes nothing here.
            if (String.IsNullOrEmpty(oSmart.Value))
            {
               oBuilder.Append("[unassigned]");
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

         return oBuilder.ToString();
      }
      #endregion
   }
}
