/*
 * Lets the user pick, from the public methods of the entity DAO type, one whose
 * DataObjectMethodAttribute matches this panel's method type, and stores its name in the matching
 * Select, Update, Insert or Delete method property of an EntityDAODataSource. The wizard calls
 * LoadData before PrepareToShow, so MethodName already holds the stored name when
 * CollectMethodInfo gathers the candidate methods and looks for that name, and FillInList then
 * lists them and preselects the match. Picking a list item updates fSelectedMethodInfo and
 * MethodName and enables the owner's Next button. For Select, SaveData rebuilds SelectParameters
 * from the chosen signature unless the existing parameters matched the same method, and
 * NextPanelID skips the parameter panel when nothing needs configuring.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using GarlaNia.DataSources.Attributes;
using System.Web.UI.WebControls;
using GarlaNia.DataSources.EntityDAO;
using System.Text;

namespace GarlaNia.DataSources.Designer
{
    public partial class PickMethodConfigurePanel: BaseWizardPanel<EntityDAODataSource>
    {
        /// <summary>
        /// Both label texts carry a {0} placeholder, so for Select "Identify the {0}Method" becomes
        /// "Identify the SelectMethod".
        /// </summary>
        public PickMethodConfigurePanel(DataObjectMethodType pMethodType, string pPanelID, BaseWizard<EntityDAODataSource> pOwnerForm):
            base(pPanelID, pOwnerForm)
        {
            fMethodType = pMethodType;
            InitializeComponent();
            label1.Text = string.Format(label1.Text, pMethodType.ToString());
            label2.Text = string.Format(label2.Text, pMethodType.ToString());
        }

        private DataObjectMethodType fMethodType;
        /// <summary>
        /// Kept in the same order as the MethodsListBox items, so a list index is also an index
        /// into this list.
        /// </summary>
        private List<MethodInfo> fMethods;

        /// <summary>
        /// Selected on the MethodsListBox.
        /// </summary>
        private MethodInfo fSelectedMethodInfo;
        /// <summary>
        /// The method matched when the panel was last prepared; SaveData compares the current pick
        /// against it to tell whether the user changed the select method.
        /// </summary>
        private MethodInfo fOriginalSelectedMethodInfo;
        /// <summary>
        /// True only when a non-empty SelectParameters collection was found to fit the matched
        /// method, meaning SaveData may leave those parameters as they are.
        /// </summary>
        private bool fKeepSelectParameters;

        public override void PrepareToShow()
        {
            CollectMethodInfo();
            FillInList();
        }


        /// <summary>
        /// Controls what is checked in the list.
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Any other DataObjectMethodType value leaves MethodName unchanged.
        /// </summary>
        public override void LoadData(EntityDAODataSource pData)
        {
            switch (fMethodType)
            {
                case DataObjectMethodType.Select: 
                    MethodName = pData.SelectMethod;
                    break;
                case DataObjectMethodType.Update:
                    MethodName = pData.UpdateMethod;
                    break;
                case DataObjectMethodType.Insert:
                    MethodName = pData.InsertMethod;
                    break;
                case DataObjectMethodType.Delete:
                    MethodName = pData.DeleteMethod;
                    break;
            }
        }
        public override void SaveData(EntityDAODataSource pData)
        {
            switch (fMethodType)
            {
                case DataObjectMethodType.Select:
                    // Parameters are rebuilt unless they were kept from a match and the user
                    // stayed on that same MethodInfo; the name comparison alone cannot catch a
                    // switch between overloads that share a name.
                    bool replaceSelectParameters = !fKeepSelectParameters || fOriginalSelectedMethodInfo != fSelectedMethodInfo;
                    if (!pData.SelectMethod.Equals(MethodName) || replaceSelectParameters)
                    {
                        pData.SelectMethod = MethodName;
                        if (replaceSelectParameters)
                        {
                            // Each rebuilt entry mirrors one method parameter by position: a
                            // SelectArgs parameter becomes a placeholder, any other becomes a
                            // Parameter whose TypeCode comes from the CLR type and whose name is
                            // left unset, so picking Find(int) yields one Int32 parameter.
                            pData.SelectParameters.Clear();
                            foreach (ParameterInfo pi in fSelectedMethodInfo.GetParameters())
                            {
                                if (pi.ParameterType != typeof(SelectArgs))
                                {
                                    Parameter pLoop = new Parameter();
                                    pLoop.Type = System.Type.GetTypeCode(pi.ParameterType);

                                    pData.SelectParameters.Add(pLoop);
                                }
                                else
                                {
                                    pData.SelectParameters.Add(new GarlaNia.DataSources.SelectArgsPlaceHolderParameter());
                                }
                            }
                        }
                    }
                    break;
                case DataObjectMethodType.Update:
                    // The non-Select types only copy the name; they keep no parameter collection
                    // here.
                    if (!pData.UpdateMethod.Equals(MethodName))
                        pData.UpdateMethod = MethodName;
                    break;
                case DataObjectMethodType.Insert:
                    if (!pData.InsertMethod.Equals(MethodName))
                        pData.InsertMethod = MethodName;
                    break;
                case DataObjectMethodType.Delete:
                    if (!pData.DeleteMethod.Equals(MethodName))
                        pData.DeleteMethod = MethodName;
                    break;
            }
        }

        public List<MethodInfo> Methods {
            get { return this.fMethods; }
        }
        public MethodInfo SelectedMethodInfo {
            get { return this.fSelectedMethodInfo; }
        }


        /// <summary>
        /// Resets every selection field before scanning, so each time the panel is shown the match
        /// is worked out again from MethodName alone.
        /// </summary>
        protected void CollectMethodInfo() {
            Cursor.Current = Cursors.WaitCursor;
            // Casts the owner form to ConfigurePEDSForm to get the type whose public methods are
            // scanned; only the first DataObjectMethodAttribute found on each method, inherited
            // ones included, is checked.
            MethodInfo[] miMethods = ((ConfigurePEDSForm)fOwnerForm).GetEntityDAOType().GetMethods();
            fMethods = new List<MethodInfo>();
            /* The Select allowed method overloading. We need to capture the first one, since it is possible
             * that the user built their own method.
             */
            MethodInfo miSelectFirst = null;
            fSelectedMethodInfo = null;
            fOriginalSelectedMethodInfo = null;
            fKeepSelectParameters = false;

            // Stays false when no name is stored, so the methods are still collected but nothing
            // is preselected; it turns false once a method is chosen, which stops further
            // matching.
            bool needMethod = !string.IsNullOrEmpty(MethodName);
            foreach (MethodInfo mi in miMethods)
            {
                object[] attr = Attribute.GetCustomAttributes(mi, typeof(System.ComponentModel.DataObjectMethodAttribute), true);
                if (attr.Length > 0 && ((DataObjectMethodAttribute)attr[0]).MethodType == fMethodType)
                {
                    fMethods.Add(mi);
                    if (needMethod)
                    {
                        if (mi.Name.Equals(MethodName))
                        {
                            // We found it
                            if (fMethodType == DataObjectMethodType.Select)
                            {
                                // The first overload with the stored name, kept as a fallback when
                                // no overload fits the existing SelectParameters.
                                if (miSelectFirst == null)
                                    miSelectFirst = mi;
                                
                                /* Unfortunately we can't support overloaded select methods selection.
                                 * The user must select the one method in the list that they are using, which allows
                                 * us to set the SelectParameters to match.
                                 * 
                                 * code below determines the fSelectedMethodInfo property.
                                 */

                                object[] attrMP = Attribute.GetCustomAttributes(mi, typeof(SelectMethodParameterAttribute), true);

                                // An overload fits when it has as many parameters as
                                // SelectParameters and, position by position, a SelectArgs
                                // parameter meets a placeholder, and any other meets an entry
                                // whose TypeCode is Empty or equal to its own and whose name, if
                                // set, is listed for it by SelectMethodParameterAttribute. For
                                // example, entries [Int32 "id"] fit Find(int key) if the attribute
                                // lists "id" for key.
                                bool match = true;
                                ParameterInfo[] aMiParms = mi.GetParameters();
                                ParameterCollection pc = fOwnerForm.fDataToEdit.SelectParameters;
                                if (aMiParms.Length == pc.Count) {
                                    for (int count = 0; count < aMiParms.Length; count++)
                                    {
                                        ParameterInfo miPLoop = aMiParms[count];
                                        Parameter pcLoop = pc[count];
                                        if (miPLoop.ParameterType == typeof(SelectArgs))
                                        {
                                            // only a place holder parameter matches a SelectArgs parameter.
                                            if (!(pcLoop is GarlaNia.DataSources.SelectArgsPlaceHolderParameter))
                                            {
                                                match = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (pcLoop.Type != System.TypeCode.Empty && 
                                                pcLoop.Type != Type.GetTypeCode(miPLoop.ParameterType))
                                            {
                                                match = false;
                                                break;
                                            }
                                            if (!string.IsNullOrEmpty(pcLoop.Name))
                                            {
                                             SelectMethodParameterAttribute attrMPLoop = SelectMethodParameterAttribute.FindInList(miPLoop.Name, attrMP);
                                                if (attrMPLoop == null || !attrMPLoop.ContainsName(pcLoop.Name))
                                                {
                                                    match = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!match)
                                            break;
                                    }
                                } 
                                else {
                                    match = false;
                                }
                                if (match)
                                {
                                    fSelectedMethodInfo = mi;
                                    needMethod = false;
                                   // A match with zero parameters has nothing to preserve, so
                                   // SaveData still rebuilds the collection, which then stays
                                   // empty.
                                   if (pc.Count > 0)
                                       fKeepSelectParameters = true;
                                }

                            } else
                            {
                                // For Update, Insert and Delete the first method with the stored
                                // name wins, whatever its parameters.
                                fSelectedMethodInfo = mi;
                                needMethod = false;
                            }
                           
                        }
                    }
                }
            }
            // No overload fit the stored parameters, so the first same-named one is selected and
            // SaveData will rebuild SelectParameters for it.
            if (miSelectFirst != null && fSelectedMethodInfo == null)
                fSelectedMethodInfo = miSelectFirst;
            // Taken after the fallback so an unchanged pick counts as the original method.
            fOriginalSelectedMethodInfo = fSelectedMethodInfo;

            Cursor.Current = Cursors.Default;
        }

        protected void FillInList()
        {
            Cursor.Current = Cursors.WaitCursor;
            MethodsListBox.Items.Clear();
            // Setting SelectedIndex below raises SelectedIndexChanged, which refreshes MethodName
            // and the description and enables Next, just as a user pick would.
            MethodsListBox.SelectedIndex = -1;
            // Populate the MethodsListBox
            if (fSelectedMethodInfo == null)
            {
                // all methods
                foreach (MethodInfo mi in fMethods)
                {
                    MethodsListBox.Items.Add(mi.Name + GetParameters(mi));
                }
            }
            else
            {
                // all methods, selecting the chosen one
                foreach (MethodInfo mi in fMethods)
                {
                    MethodsListBox.Items.Add(mi.Name + GetParameters(mi));
                    // Only the first item equal to the selected MethodInfo is selected.
                    if (MethodsListBox.SelectedIndex == -1 && mi == fSelectedMethodInfo)
                        MethodsListBox.SelectedIndex = MethodsListBox.Items.Count - 1;

                }
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Constructs a parameter list for the methods in the ListBox
        /// </summary>
        /// <param name="pMI"></param>
        /// <returns></returns>
        private string GetParameters(MethodInfo pMI)
        {
            // Builds the list text from the parameters, for example "GetAll(SelectArgs)"; every
            // other parameter shows the name given by GetBestFitName followed by " [type: Int32]"
            // or its own type name.
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            object[] attr = Attribute.GetCustomAttributes(pMI, typeof(SelectMethodParameterAttribute), true);
            ParameterInfo[] pi = pMI.GetParameters();
            bool first = true;
            for (int count = 0;count < pi.Length; count++)
            {
                ParameterInfo piLoop = pi[count];
                if (!first)
                    sb.Append(", ");
                first = false;
                if (piLoop.ParameterType == typeof(SelectArgs))
                {
                    sb.Append("SelectArgs");
                }
                else
                {
                    sb.Append(SelectMethodParameterAttribute.GetBestFitName(piLoop.Name, attr));
                    sb.Append(" [type: ");
                    sb.Append(piLoop.ParameterType.Name);
                    sb.Append("]");
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        public override string NextPanelID
        {
            get {
                // A method with no parameters, or with only one SelectArgs parameter, goes
                // straight to "EnableModes"; any other signature, or no selection, leads to
                // "SelectParm". The same rule applies to every method type.
                if (fSelectedMethodInfo != null)
                {
                    ParameterInfo[] pi = fSelectedMethodInfo.GetParameters();
                    int count = pi.Length;
                    // if no parameters, then we don't need to go to next panel.
                    if (count == 0)
                        return "EnableModes";
                    if (count == 1 && pi[0].ParameterType == typeof(SelectArgs))
                        return "EnableModes";
                }
                return "SelectParm";
            } 
        }



        /// <summary>
        /// Called after selecting an method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MethodsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MethodsListBox.SelectedIndex < 0)
                return;
            // Works because FillInList adds items in fMethods order.
            fSelectedMethodInfo = fMethods[MethodsListBox.SelectedIndex];
            MethodName = fSelectedMethodInfo.Name;

            object[] attr = Attribute.GetCustomAttributes(fSelectedMethodInfo, typeof(System.ComponentModel.DescriptionAttribute), true);
            TypeDescLabel.Text = attr.Length > 0 ? ((System.ComponentModel.DescriptionAttribute)attr[0]).Description : "";
            // Any pick makes IsValid true, since it sets MethodName and fSelectedMethodInfo
            // together, so Next is enabled without asking IsValid.
            fOwnerForm.UpdateNextButton(true);
        }

        public override bool IsValid()
        {
            // A stored name that no listed method has selects nothing, and SaveData needs the
            // method, so the user must pick one from the list.
            return !string.IsNullOrEmpty(MethodName) && fSelectedMethodInfo != null;

        }
    }
}
