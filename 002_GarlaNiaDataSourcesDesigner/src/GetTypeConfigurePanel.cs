using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.Designer
{
    /// <summary>
    /// The first panel: picks the Entity class, which names its EntityDAO through the
    /// EntityDAOTypeAttribute, and optionally the DataContext class.
    /// </summary>
    public partial class GetTypeConfigurePanel : BaseWizardPanel<EntityDAODataSource>
    {
        public GetTypeConfigurePanel(string pPanelID, BaseWizard<EntityDAODataSource> pOwnerForm) :
            base(pPanelID, pOwnerForm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The first item of the context list. It leaves DataContextTypeName unassigned (null),
        /// so the data source finds the DataContext at run time.
        /// </summary>
        public const string cContextFoundAtRunTime = "(found at run time)";

        private List<Type> fEntityTypes;
        private List<Type> fContextTypes;

        /// <summary>
        /// Selected on the TypesListBox. Later panels read it through ConfigurePEDSForm.GetEntityDAOType.
        /// </summary>
        private Type fSelectedType;

        /// <summary>
        /// Controls what is selected in the entity list.
        /// </summary>
        public string EntityTypeName { get; set; }

        /// <summary>
        /// Controls what is selected in the context list. Null means found at run time.
        /// </summary>
        public string DataContextTypeName { get; set; }

        public Type SelectedType
        {
            get { return fSelectedType; }
        }

        public override void LoadData(EntityDAODataSource pData)
        {
            // Only the names are copied. Matching them against real types waits until
            // PrepareToShow, like the method picker does.
            EntityTypeName = pData.EntityTypeName;
            DataContextTypeName = pData.DataContextTypeName;
        }

        public override void SaveData(EntityDAODataSource pData)
        {
            if (fSelectedType == null)
                return;
            string sTypeName = fSelectedType.FullName;
            if (!sTypeName.Equals(pData.EntityTypeName))
            {
                // Another entity has another EntityDAO, whose methods are not those already
                // named. Empty strings (not null) keep the method panel's Equals calls safe.
                pData.EntityTypeName = sTypeName;
                pData.SelectMethod = "";
                pData.InsertMethod = "";
                pData.UpdateMethod = "";
                pData.DeleteMethod = "";
            }
            pData.DataContextTypeName = DataContextTypeName;
        }

        public override void PrepareToShow()
        {
            CollectTypes();
            FillInLists();
        }

        /// <summary>
        /// Asks the host's ITypeDiscoveryService for the project's classes. Entities are the
        /// classes with an EntityDAOTypeAttribute (inherited ones count); contexts are the
        /// concrete classes that implement IDataContext. Both lists are sorted by full name.
        /// </summary>
        protected void CollectTypes()
        {
            Cursor.Current = Cursors.WaitCursor;
            fEntityTypes = new List<Type>();
            fContextTypes = new List<Type>();
            fSelectedType = null;
            ITypeDiscoveryService oDiscovery = fOwnerForm.fSite == null ? null :
                (ITypeDiscoveryService)fOwnerForm.fSite.GetService(typeof(ITypeDiscoveryService));
            if (oDiscovery != null)
            {
                foreach (Type oType in oDiscovery.GetTypes(typeof(object), true))
                {
                    if (!oType.IsClass || oType.IsAbstract || oType.IsGenericTypeDefinition)
                        continue;
                    if (Attribute.GetCustomAttributes(oType, typeof(EntityDAOTypeAttribute), true).Length > 0)
                    {
                        if (!fEntityTypes.Contains(oType))
                            fEntityTypes.Add(oType);
                    }
                    else if (typeof(IDataContext).IsAssignableFrom(oType) && !fContextTypes.Contains(oType))
                        fContextTypes.Add(oType);
                }
            }
            Comparison<Type> oByName = delegate(Type pA, Type pB) { return string.CompareOrdinal(pA.FullName, pB.FullName); };
            fEntityTypes.Sort(oByName);
            fContextTypes.Sort(oByName);
            // The stored name is compared to both the full and the assembly-qualified name.
            foreach (Type oType in fEntityTypes)
                if (oType.FullName == EntityTypeName || oType.AssemblyQualifiedName == EntityTypeName)
                    fSelectedType = oType;
            Cursor.Current = Cursors.Default;
        }

        protected void FillInLists()
        {
            TypesListBox.Items.Clear();
            TypesListBox.SelectedIndex = -1;
            // List index i equals fEntityTypes index i, which the SelectedIndexChanged handler relies on.
            foreach (Type oType in fEntityTypes)
            {
                TypesListBox.Items.Add(oType.FullName);
                if (oType == fSelectedType)
                    TypesListBox.SelectedIndex = TypesListBox.Items.Count - 1;
            }
            // Context index i + 1 equals fContextTypes index i; item 0 is "found at run time".
            // A stored name that is not discovered is kept and shown as its own item.
            string sContext = DataContextTypeName;
            ContextComboBox.Items.Clear();
            ContextComboBox.Items.Add(cContextFoundAtRunTime);
            int iSelected = 0;
            foreach (Type oType in fContextTypes)
            {
                ContextComboBox.Items.Add(oType.FullName);
                if (oType.FullName == sContext || oType.AssemblyQualifiedName == sContext)
                    iSelected = ContextComboBox.Items.Count - 1;
            }
            if (iSelected == 0 && !string.IsNullOrEmpty(sContext))
            {
                ContextComboBox.Items.Add(sContext);
                iSelected = ContextComboBox.Items.Count - 1;
            }
            ContextComboBox.SelectedIndex = iSelected;
        }

        public override string NextPanelID
        {
            get { return ConfigurePEDSForm.cGetQueryPanelID; }
        }

        /// <summary>
        /// Called after selecting an entity type.
        /// </summary>
        private void TypesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A negative index occurs while the list is cleared or refilled.
            if (TypesListBox.SelectedIndex < 0)
                return;
            fSelectedType = fEntityTypes[TypesListBox.SelectedIndex];
            EntityTypeName = fSelectedType.FullName;

            object[] attr = Attribute.GetCustomAttributes(fSelectedType, typeof(DescriptionAttribute), true);
            TypeDescLabel.Text = (attr.Length > 0 ? ((DescriptionAttribute)attr[0]).Description + " " : "") +
                "EntityDAO: " + ((EntityDAOTypeAttribute)Attribute.GetCustomAttributes(fSelectedType, typeof(EntityDAOTypeAttribute), true)[0]).EntityDAOType?.FullName;
            fOwnerForm.UpdateNextButton(true);
        }

        private void ContextComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataContextTypeName = ContextComboBox.SelectedIndex <= 0 ? null : (string)ContextComboBox.SelectedItem;
        }

        public override bool IsValid()
        {
            return fSelectedType != null;
        }
    }
}
