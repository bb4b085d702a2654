using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using GarlaNia.DataSources;
using System.ComponentModel.Design;
using System.ComponentModel;
using GarlaNia.DataSources.Attributes;

namespace GarlaNia.DataSources.Designer
{
   /// <summary>
   /// A Simple Wizard for configuring EntityDAODataSource
   /// The basics: For each panel, include a CreatePanel method that creates the panel, 
   /// adds it to the arraylist and returns it. (Add)
   /// Create an OnClick_PanelName for the clicking the button with the corresponding label indicating that
   /// the link to that panel was clicked
   /// </summary>
   public class ConfigurePEDSForm : BaseWizard<EntityDAODataSource>
   {
      #region Constructors

      // Only one constructor is supplied that takes the required pData object
      public ConfigurePEDSForm(EntityDAODataSource pData, IServiceProvider pSite)
         : base(pData, pSite, "Configure the EntityDAODataSource control")
      {
         InitializeComponent();
      }
      #endregion

      #region Constant Members
      public const string cGetTypePanelID = "GetType";
      public const string cGetQueryPanelID = "Query";
      public const string cSelectParamPanelID = "SelectParm";
      public const string cEnableModesPanelID = "EnableModes";
      #endregion

      #region CreatePanels Method
      /// <summary>
      /// Panels are added in display order: type, select method, select parameters, enable modes.
      /// The panel IDs defined above are how GetPanel finds them later, so each ID must stay
      /// unique.
      /// </summary>
      public override void CreatePanels(List<BaseWizardPanel<EntityDAODataSource>> pPanels)
      {
         GetTypeConfigurePanel oEntityPanel = new GetTypeConfigurePanel(cGetTypePanelID, this);

         pPanels.Add(oEntityPanel);
         PickMethodConfigurePanel oModePanel = new PickMethodConfigurePanel(DataObjectMethodType.Select, cGetQueryPanelID, this);
         pPanels.Add(oModePanel);
         DefineParametersPanel oSelectParamPanel = new DefineParametersPanel(DataObjectMethodType.Select, cSelectParamPanelID, this);
         pPanels.Add(oSelectParamPanel);
         EnableModesPanel oEnableModesPanel = new EnableModesPanel(cEnableModesPanelID, this);
         pPanels.Add(oEnableModesPanel);

         // In select-parameters-only mode, any panel whose value is already set is loaded,
         // prepared and disabled, so only the missing steps and the parameter panel stay active.
         if (ForSelectParameters)
         {
            // Preconfigure the type, quick.
            if (!String.IsNullOrEmpty(fDataToEdit.EntityTypeName))
            {
               // we have a type, save state and skip it
               oEntityPanel.LoadData(fDataToEdit);
               // PrepareToShow runs even though the panel is disabled, so that its selection is in
               // place for later panels that read it.
               oEntityPanel.PrepareToShow();
               oEntityPanel.PanelEnabled = false;
            }

            // The method panel is only skipped when a select method already exists; an empty
            // SelectMethod leaves it enabled so the user must pick one.
            if (!String.IsNullOrEmpty(fDataToEdit.SelectMethod))
            {
               oModePanel.LoadData(fDataToEdit);
               oModePanel.PrepareToShow();
               oModePanel.PanelEnabled = false;
            }

            // skip the enable modes, it doesn't matter
            oEnableModesPanel.PanelEnabled = false;
         }
      }
      #endregion

      #region ForSelectParameters Property
      /// <summary>
      /// Set to true when we are configuring ONLY the select parameters
      /// </summary>
      public bool ForSelectParameters { get; set; }
      #endregion

      #region GetEntityDAOType Method
      /// <summary>
      /// Reads the DAO type from the EntityDAOTypeAttribute on the selected entity type, with
      /// inherited attributes included. Throws if no type is selected or the attribute is missing.
      /// </summary>
      public Type GetEntityDAOType()
      {
         GetTypeConfigurePanel oEntityPanel = GetPanel(cGetTypePanelID) as GetTypeConfigurePanel;
         if (oEntityPanel.SelectedType == null)
            throw new Exception("No SelectedType is identified in the GetType panel.");
         object[] aAtts = System.Attribute.GetCustomAttributes(oEntityPanel.SelectedType, typeof(EntityDAOTypeAttribute), true); 
         if (aAtts.Length == 0)
            throw new Exception("The Entity class must specify an EntityDAOTypeAttribute");   
         // When several attributes match, only the first one returned is used.
         return ((EntityDAOTypeAttribute)aAtts[0]).EntityDAOType;         
      }
      #endregion

      #region GetSelectMethodInfo Method
      public MethodInfo GetSelectMethodInfo()
      {
         return GetMethodInfo(cGetQueryPanelID);
      }
      /// <summary>
      /// pPanelID is not used here; the lookup always targets the query panel. Throws when no
      /// method is selected.
      /// </summary>
      private MethodInfo GetMethodInfo(string pPanelID)
      {
         MethodInfo oInfo = ((PickMethodConfigurePanel)GetPanel(cGetQueryPanelID)).SelectedMethodInfo;
         if (oInfo == null)
            throw new Exception("");
         else
            return oInfo;
      }
      #endregion

      #region Dispose Method
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components;

      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }
      #endregion
      
      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
      }
      #endregion
   }
}
