using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace GarlaNia.DataSources.Designer
{
    /// <summary>
    /// The last panel: turns the Insert, Update and Delete modes of the data source on or off.
    /// </summary>
    public partial class EnableModesPanel : BaseWizardPanel<EntityDAODataSource>
    {
        public EnableModesPanel(string pPanelID, BaseWizard<EntityDAODataSource> pOwnerForm) :
            base(pPanelID, pOwnerForm)
        {
            InitializeComponent();
        }

        public override void LoadData(EntityDAODataSource pData)
        {
            InsertCheckBox.Checked = pData.EnableInsert;
            UpdateCheckBox.Checked = pData.EnableUpdate;
            DeleteCheckBox.Checked = pData.EnableDelete;
        }

        public override void SaveData(EntityDAODataSource pData)
        {
            pData.EnableInsert = InsertCheckBox.Checked;
            pData.EnableUpdate = UpdateCheckBox.Checked;
            pData.EnableDelete = DeleteCheckBox.Checked;
        }

        /// <summary>
        /// A mode can be turned on only when the EntityDAO has a method tagged for it with a
        /// DataObjectMethodAttribute, the same tag the method panel lists by. A mode it lacks
        /// is shown off.
        /// </summary>
        public override void PrepareToShow()
        {
            Type oDAOType = ((ConfigurePEDSForm)fOwnerForm).GetEntityDAOType();
            PrepareCheckBox(InsertCheckBox, HasMethod(oDAOType, DataObjectMethodType.Insert));
            PrepareCheckBox(UpdateCheckBox, HasMethod(oDAOType, DataObjectMethodType.Update));
            PrepareCheckBox(DeleteCheckBox, HasMethod(oDAOType, DataObjectMethodType.Delete));
        }

        private static void PrepareCheckBox(CheckBox pCheckBox, bool pAvailable)
        {
            pCheckBox.Enabled = pAvailable;
            if (!pAvailable)
                pCheckBox.Checked = false;
        }

        private static bool HasMethod(Type pDAOType, DataObjectMethodType pMethodType)
        {
            foreach (MethodInfo mi in pDAOType.GetMethods())
            {
                object[] attr = Attribute.GetCustomAttributes(mi, typeof(DataObjectMethodAttribute), true);
                if (attr.Length > 0 && ((DataObjectMethodAttribute)attr[0]).MethodType == pMethodType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The last panel. An empty ID (not null, which GetPanel and GetNextPanel cannot take)
        /// matches no panel, so the wizard disables Next here.
        /// </summary>
        public override string NextPanelID
        {
            get { return string.Empty; }
        }

        public override bool IsValid()
        {
            return true;
        }
    }
}
