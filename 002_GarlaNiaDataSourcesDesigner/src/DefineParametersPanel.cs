using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources.Designer
{
    /// <summary>
    /// Defines where each parameter of the chosen method gets its value: a name (the method
    /// parameter's own name or an alias from its SelectMethodParameterAttribute), a source
    /// (SourceForParameterValue), the source's field and a default value. It edits the parameters
    /// through SmartParameterData, one per method parameter and in the method's order.
    /// </summary>
    public partial class DefineParametersPanel : BaseWizardPanel<EntityDAODataSource>
    {
        public DefineParametersPanel(DataObjectMethodType pMethodType, string pPanelID, BaseWizard<EntityDAODataSource> pOwnerForm) :
            base(pPanelID, pOwnerForm)
        {
            fMethodType = pMethodType;
            InitializeComponent();
            label1.Text = string.Format(label1.Text, pMethodType.ToString());
            // Every source but the SelectArgs placeholder, which stands only for a SelectArgs
            // method parameter, and Unassigned, which no parameter class has.
            foreach (SourceForParameterValue oSource in Enum.GetValues(typeof(SourceForParameterValue)))
                if (oSource != SourceForParameterValue.SelectArgs && oSource != SourceForParameterValue.Unassigned)
                    SourceComboBox.Items.Add(oSource.ToString());
        }

        private DataObjectMethodType fMethodType;

        /// <summary>
        /// One method parameter and the parameter that feeds it.
        /// </summary>
        private class ParameterRow
        {
            public ParameterInfo Info;
            /// <summary>The parameter as loaded; null when the collection had none at this position.</summary>
            public Parameter Original;
            /// <summary>Null for a SelectArgs method parameter, which the placeholder fills.</summary>
            public SmartParameterData Data;
            public string Name;
            /// <summary>The names the method accepts: its SelectMethodParameterAttribute's actual and alias names.</summary>
            public List<string> Names = new List<string>();
            public string Description;
        }

        private List<Parameter> fLoadedParameters;
        private List<ParameterRow> fRows = new List<ParameterRow>();
        /// <summary>The rows that the list shows, that is all but the SelectArgs rows.</summary>
        private List<ParameterRow> fListedRows = new List<ParameterRow>();
        private ParameterRow fCurrentRow;

        public override void LoadData(EntityDAODataSource pData)
        {
            // The method panel has just rebuilt or matched these, so they line up with the method
            // parameters by position.
            fLoadedParameters = new List<Parameter>();
            foreach (Parameter oParam in pData.SelectParameters)
                fLoadedParameters.Add(oParam);
        }

        public override void PrepareToShow()
        {
            MethodInfo oMethod = ((ConfigurePEDSForm)fOwnerForm).GetSelectMethodInfo();
            object[] aAttr = Attribute.GetCustomAttributes(oMethod, typeof(SelectMethodParameterAttribute), true);
            fRows.Clear();
            fListedRows.Clear();
            ParameterInfo[] aInfos = oMethod.GetParameters();
            for (int count = 0; count < aInfos.Length; count++)
            {
                ParameterRow oRow = new ParameterRow();
                oRow.Info = aInfos[count];
                oRow.Original = count < fLoadedParameters.Count ? fLoadedParameters[count] : null;
                fRows.Add(oRow);
                if (oRow.Info.ParameterType == typeof(SelectArgs))
                    continue;
                // A missing parameter starts as a plain one of the method parameter's type, the
                // way the method panel builds them.
                if (oRow.Original == null || oRow.Original is SelectArgsPlaceHolderParameter)
                {
                    oRow.Original = new Parameter();
                    oRow.Original.Type = Type.GetTypeCode(oRow.Info.ParameterType);
                }
                oRow.Data = new SmartParameterData(oRow.Original);
                oRow.Name = oRow.Original.Name ?? "";
                // A blank name matches any method parameter. Other names must be listed by the
                // attribute, or the method panel would not match these parameters again.
                oRow.Names.Add("");
                SelectMethodParameterAttribute oAttr = SelectMethodParameterAttribute.FindInList(oRow.Info.Name, aAttr);
                if (oAttr != null)
                {
                    oRow.Names.Add(oAttr.ActualName);
                    if (!string.IsNullOrEmpty(oAttr.AliasNames))
                        foreach (string sAlias in oAttr.AliasNames.Split('|'))
                            if (!oRow.Names.Contains(sAlias))
                                oRow.Names.Add(sAlias);
                    oRow.Description = oAttr.Description;
                }
                if (!oRow.Names.Contains(oRow.Name))
                    oRow.Names.Add(oRow.Name);
                fListedRows.Add(oRow);
            }
            ParametersListBox.Items.Clear();
            foreach (ParameterRow oRow in fListedRows)
                ParametersListBox.Items.Add(SelectMethodParameterAttribute.GetBestFitName(oRow.Info.Name, aAttr) +
                    " [type: " + oRow.Info.ParameterType.Name + "]");
            fCurrentRow = null;
            ParametersListBox.SelectedIndex = fListedRows.Count > 0 ? 0 : -1;
            ShowRow();
        }

        public override void SaveData(EntityDAODataSource pData)
        {
            // Nothing to save before the panel was shown.
            if (fRows.Count == 0)
                return;
            // The parameters are rebuilt in the method's order from copies, so the original data
            // never shares a Parameter object with the wizard's working copy.
            pData.SelectParameters.Clear();
            foreach (ParameterRow oRow in fRows)
            {
                if (oRow.Data == null)
                {
                    SelectArgsPlaceHolderParameter oHolder = oRow.Original as SelectArgsPlaceHolderParameter;
                    pData.SelectParameters.Add(oHolder != null ? (Parameter)((ICloneable)oHolder).Clone() : new SelectArgsPlaceHolderParameter());
                    continue;
                }
                // GetParameter keeps the copy when the source's class is unchanged, else makes one
                // of the new class with the copy's settings. It applies no name, so it is set here.
                Parameter oParam = oRow.Data.GetParameter((Parameter)((ICloneable)oRow.Original).Clone());
                oParam.Name = oRow.Name;
                oParam.Type = Type.GetTypeCode(oRow.Info.ParameterType);
                pData.SelectParameters.Add(oParam);
            }
        }

        public override string NextPanelID
        {
            get { return ConfigurePEDSForm.cEnableModesPanelID; }
        }

        /// <summary>
        /// Valid when every parameter whose source reads a named field, control, cookie, session
        /// or profile entry has that name. A Direct value and UrlRouting need none.
        /// </summary>
        public override bool IsValid()
        {
            foreach (ParameterRow oRow in fListedRows)
            {
                if (!NeedsValue(oRow.Data))
                    continue;
                if (string.IsNullOrEmpty(oRow.Data.Value))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when the source stores Value in its own property (not the DefaultValue of a Direct
        /// parameter).
        /// </summary>
        private static bool NeedsValue(SmartParameterData pData)
        {
            string sValueName = pData.GetValuePropertyName();
            return !string.IsNullOrEmpty(sValueName) && sValueName != "DefaultValue";
        }

        /// <summary>
        /// Puts the current row into the edit controls. fCurrentRow stays null while they are
        /// filled, so their change handlers write nothing back.
        /// </summary>
        private void ShowRow()
        {
            fCurrentRow = null;
            int iIndex = ParametersListBox.SelectedIndex;
            ParameterRow oRow = iIndex >= 0 ? fListedRows[iIndex] : null;
            EditPanel.Enabled = oRow != null;
            if (oRow == null)
                return;
            NameComboBox.Items.Clear();
            foreach (string sName in oRow.Names)
                NameComboBox.Items.Add(sName);
            NameComboBox.SelectedIndex = oRow.Names.IndexOf(oRow.Name);
            NameComboBox.Enabled = oRow.Names.Count > 1;
            SourceComboBox.SelectedIndex = SourceComboBox.Items.IndexOf(oRow.Data.SourceForValueAsString);
            ValueTextBox.Text = oRow.Data.Value ?? "";
            DefaultValueTextBox.Text = oRow.Data.DefaultValue ?? "";
            ParamDescLabel.Text = oRow.Description ?? "";
            fCurrentRow = oRow;
            UpdateValueControls();
        }

        /// <summary>
        /// Names the Value box after the property of the source's parameter class that receives it
        /// (QueryStringField, ControlID, ...). A Direct parameter's value is its DefaultValue, so its
        /// own default box is off; UrlRouting takes no value.
        /// </summary>
        private void UpdateValueControls()
        {
            string sValueName = fCurrentRow.Data.GetValuePropertyName();
            ValueLabel.Text = string.IsNullOrEmpty(sValueName) ? "Value:" : sValueName + ":";
            ValueTextBox.Enabled = !string.IsNullOrEmpty(sValueName);
            DefaultValueTextBox.Enabled = sValueName != "DefaultValue";
            fOwnerForm.UpdateNextButton(IsValid());
        }

        private void ParametersListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowRow();
        }

        private void NameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (fCurrentRow != null && NameComboBox.SelectedIndex >= 0)
                fCurrentRow.Name = (string)NameComboBox.SelectedItem;
        }

        private void SourceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (fCurrentRow == null || SourceComboBox.SelectedIndex < 0)
                return;
            fCurrentRow.Data.SourceForValueAsString = (string)SourceComboBox.SelectedItem;
            UpdateValueControls();
        }

        private void ValueTextBox_TextChanged(object sender, EventArgs e)
        {
            if (fCurrentRow == null)
                return;
            fCurrentRow.Data.Value = ValueTextBox.Text;
            fOwnerForm.UpdateNextButton(IsValid());
        }

        private void DefaultValueTextBox_TextChanged(object sender, EventArgs e)
        {
            if (fCurrentRow != null)
                fCurrentRow.Data.DefaultValue = DefaultValueTextBox.Text;
        }
    }
}
