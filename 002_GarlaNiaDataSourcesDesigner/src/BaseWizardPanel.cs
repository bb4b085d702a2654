using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarlaNia.DataSources.Designer
{
    /// <summary>
    /// Contains a single panel in the wizard. This is the base class.
    /// </summary>
    public abstract partial class BaseWizardPanel<TData> : UserControl where TData : System.ICloneable
    {
        public BaseWizardPanel(string pPanelID, BaseWizard<TData> pOwnerForm)
        {
            // PanelID is the lookup key for GetPanel and GetNextPanel, so an empty ID could never
            // be found and is refused here rather than breaking navigation later.
            if (string.IsNullOrEmpty(pPanelID))
                throw new ArgumentNullException("pPanelID");
            PanelID = pPanelID;
            // The owner form is kept so subclasses can reach the edited data and the wizard's
            // buttons; it is not checked for null.
            fOwnerForm = pOwnerForm;
            InitializeComponent();
        }
        protected BaseWizard<TData> fOwnerForm;
        private string fPreviousPanelID;

        /// <summary>
        /// Controls if it will show up in the wizard and is a valid panel in the NextPanelID chain.
        /// </summary>
        private bool fPanelEnabled = true;

        /// <summary>
        /// Returns the identifier for this panel. Each panel must have a unique value.
        /// Supplied in the constructor.
        /// </summary>
        public virtual string PanelID { get; private set; } 

        /// <summary>
        /// Returns or sets the identifier for the previous panel.
        /// Only the BaseWizard class should assign to it.
        /// 
        /// This is null for the first panel. Only the
        /// BaseWizard cares about the order that the panels are in and it updates this
        /// property on the panels.
        /// </summary>
        public virtual string PreviousPanelID 
        { 
            get { return fPreviousPanelID; }
            set { fPreviousPanelID = value; }
        } 

        /// <summary>
        /// Returns the identifier for the next panel in normal progression.
        /// </summary>
        public abstract string NextPanelID { get; }

        /// <summary>
        /// Controls if this panel is shown in the progression. Set it to false
        /// when the NextPanelID needs to skip this panel.
        /// 
        /// You are responsible for setting this False or True
        /// depending on the conditions in NextPanelID. The BaseWizard class will never
        /// set this property.
        /// 
        /// By default, it is enabled.
        /// </summary>
        public bool PanelEnabled { get { return fPanelEnabled;} set { fPanelEnabled = value;}}

        /// <summary>
        /// Called when the panel is going to be shown. This happens
        /// while navigating with the Next button.
        /// 
        /// Override it to perform some initial setup after LoadData has been called. Its
        /// best for expensive operations that aren't needed if the panel is skipped.
        /// Keep in mind that its called after LoadData is called.
        /// 
        /// If your panel needs some data to establish its ddl list, call it here.
        /// </summary>
        public virtual void PrepareToShow()
        {

        }

        /// <summary>
        /// Called when its time to load the panel with information from the data being edited.
        /// Uses a Clone of the original data.
        /// </summary>
        /// <param name="pData"></param>
        public abstract void LoadData(TData pData);

        /// <summary>
        /// Called when its time to save the panel with information to the data.
        /// If the wizard is cancelled, it never saves to the original data.
        /// </summary>
        /// <param name="pData"></param>
        public abstract void SaveData(TData pData);

        /// <summary>
        /// Called when the user is about to navigate away from this panel, when validation
        /// is needed to stop the navigation.
        /// 
        /// Return if it is correctly formatted and valid for display with the current values.
        /// </summary>
        /// <returns>true when valid.</returns>
        public abstract bool IsValid();

        /// <summary>
        /// Cancelling Validating keeps focus on this panel while IsValid returns false. Buttons
        /// with CausesValidation off, such as Previous and Cancel, still work.
        /// </summary>
        private void BaseWizardPanel_Validating(object sender, CancelEventArgs e)
        {
            e.Cancel = !IsValid();
        }
        
    }
}
