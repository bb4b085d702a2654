using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarlaNia.DataSources.Designer
{
    /// <summary>
    /// The framework for wizards, applications with multiple panel views.
    /// </summary>
    public partial class BaseWizard<TData>:  Form where TData:System.ICloneable
    {
        /// <summary>
        /// Constructor. Call only from subclasses.
        /// </summary>
        /// <param name="pDataToEdit">The original data structure. Will never be null. It is not changed
        /// until the Finish button is clicked.
        /// Also initializes the data (fDataToEdit) to a clone of this data structure.</param>
        /// <param name="pSite"></param>
        /// <param name="pTitle"></param>
        public BaseWizard(TData pDataToEdit, IServiceProvider pSite, string pTitle) 
        {
            // The original is kept untouched until Finish. Panels load and save against this
            // clone, so Cancel discards every change.
            if (pDataToEdit == null)
                throw new ArgumentNullException("pDataToEdit");
            fOriginalDataToEdit = pDataToEdit;
            fDataToEdit = (TData)pDataToEdit.Clone();
            fSite = pSite;
            InitializeComponent();
            this.Text = pTitle;
        }
        private List<BaseWizardPanel<TData>> fPanels = new List<BaseWizardPanel<TData>>();

        public IServiceProvider fSite; 

        public TData fDataToEdit;

        private TData fOriginalDataToEdit;

        /// <summary>
        /// The panel that is currently visible.
        /// </summary>
        public BaseWizardPanel<TData> fCurrentPanel;

        /// <summary>
        /// Override this to create all the panels and add them to this collection.
        /// </summary>
        /// <param name="pPanels"></param>
        public virtual void CreatePanels(List<BaseWizardPanel<TData>> pPanels)
        {
        }

        /// <summary>
        /// Returns the panel by its PanelID. Will work whether or not the panel
        /// is enabled or not.
        /// 
        /// May return null.
        /// </summary>
        /// <param name="pPanelID"></param>
        /// <returns></returns>
        public BaseWizardPanel<TData> GetPanel(string pPanelID)
        {
            // IDs are compared without regard to case. A null pPanelID throws here, so callers
            // must not pass a null NextPanelID.
            foreach (BaseWizardPanel<TData> bwpLoop in fPanels)
            {
                if (pPanelID.Equals(bwpLoop.PanelID, StringComparison.InvariantCultureIgnoreCase))
                {
                    return bwpLoop; 
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the next panel based on what pPanelID is. Works with the 
        /// enabled property of each panel. Will only return a panel with
        /// PanelEnabled = true.
        /// </summary>
        /// <param name="pPanelID"></param>
        /// <returns></returns>
        public BaseWizardPanel<TData> GetNextPanel(string pPanelID)
        {
            foreach (BaseWizardPanel<TData> bwpLoop in fPanels)
            {
                // The loop does not restart when it follows a disabled panel's NextPanelID, so the
                // panel it skips to must come later in fPanels, or it is not found.
                if (pPanelID.Equals(bwpLoop.PanelID, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (bwpLoop.PanelEnabled)
                    {
                        return bwpLoop;
                    } 
                    else
                        // Get the next forward in the chain
                        pPanelID = bwpLoop.NextPanelID;
                }
            }
            return null;
        }


        /// <summary>
        /// When this loads, create the panels and setup the first panel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseWizard_Load(object sender, EventArgs e)
        {
            
                // Panels are added to the holder hidden, and only the current panel is made
                // visible by navigation.
                CreatePanels(fPanels);
                //create the config panels and hide them.
                foreach (BaseWizardPanel<TData> bwp in fPanels)
                {
                    WizardPanelHolder.Controls.Add(bwp);
                    bwp.Visible = false;
                }
                /* Try to move to the first panel.
                 * This function will deactivate the Next button if not applicable.
                 * */
                TryNextPanel();
                // The resize handler sizes every panel to the holder's client area, so it must run once
                // the panels have been added.
                WizardPanelHolder_Resize(this, EventArgs.Empty);
            
        }

        private void WizardPanelHolder_Resize(object sender, EventArgs e)
        {
            foreach (BaseWizardPanel<TData> bwp in fPanels)
                bwp.Bounds = WizardPanelHolder.ClientRectangle;
        }

        /// <summary>
        /// Called when the Finish button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FinishBtn_Click(object sender, EventArgs e)
        {
            // Only the panel on screen is validated. Panels that were visited earlier already
            // passed validation before Next.
            if (fCurrentPanel != null)
            {
                if (!fCurrentPanel.IsValid())
                    return;
            }
            // Data goes to the original only on Finish. DialogResult is set afterwards, so an
            // exception in a panel's save leaves the dialog open.
            UpdateOriginalData(fOriginalDataToEdit);
            DialogResult = DialogResult.OK;
            Close(); //We're responsible for closing the form.        
        }
        /// <summary>
        /// Updates the Original Data.
        /// </summary>
        /// <param name="pOriginalData"></param>
        protected virtual void UpdateOriginalData (TData pOriginalData)
        {
            // go through all the panels.
            BaseWizardPanel<TData> bwp = fPanels[0];
            // Panels are saved along the NextPanelID chain from the first panel to the current
            // one. Panels after the current one are never saved.
            while (bwp != null)
            {
                /* Check to see if the panel is enabled. If its disabled, its not showing and
                 * its fields should not be saved. */
                if (bwp.PanelEnabled)
                    bwp.SaveData(pOriginalData);
                if (bwp == fCurrentPanel)
                    break;
                // A NextPanelID that is not found ends the walk because GetPanel returns null.
                bwp = GetPanel(bwp.NextPanelID);
            }

        }


        /// <summary>
        /// Attempt to move to the next panel.
        /// It saves the current panel's data and validates it.
        /// Then asks the form for the next panel, and does your wizard loading tasks.
        /// </summary>
        protected virtual void TryNextPanel()
        {
            // does the current panel validate and exist?
            if (fCurrentPanel != null)
            {
                // The panel saves into the clone before it is validated, so even invalid input is
                // written to the working copy.
                fCurrentPanel.SaveData(fDataToEdit);
                if (!fCurrentPanel.IsValid())       // keep it on screen until valid.
                    return;
                else
                    if (GetPanel(fCurrentPanel.NextPanelID) == null) // done navigating
                        return;
                // else next panel.
            }
            BaseWizardPanel<TData> bwpNext;
            if (fCurrentPanel != null)
                bwpNext = GetNextPanel(fCurrentPanel.NextPanelID);
            else
                bwpNext = GetNextPanel(fPanels[0].PanelID);

            if (bwpNext != null)
            {
                // next panel to navigate to?

                bwpNext.PreviousPanelID = fCurrentPanel != null ? fCurrentPanel.PanelID : null;
                // LoadData must come before PrepareToShow, because panels such as the method
                // picker match against the values loaded here.
                bwpNext.LoadData(fDataToEdit);
                bwpNext.PrepareToShow();
                bwpNext.Visible = true;
                if (fCurrentPanel != null)
                    fCurrentPanel.Visible = false;
                fCurrentPanel = bwpNext;
                // Previous is enabled only when the panel was reached from another one, so the
                // first panel cannot go back.
                PreviousBtn.Enabled = !string.IsNullOrEmpty(fCurrentPanel.PreviousPanelID);
                NextBtn.Enabled = fCurrentPanel.IsValid() && GetNextPanel(fCurrentPanel.NextPanelID) != null;

            } // no next panel to go    
        }

        protected virtual void TryPrevPanel()
        {
            BaseWizardPanel<TData> pPanel = null;
            // do we have a previous panel
            if (!string.IsNullOrEmpty(fCurrentPanel.PreviousPanelID))
            {
                // Going back does not save the panel being left, so unsaved edits on it remain
                // only in its controls.
                pPanel = this.GetPanel(fCurrentPanel.PreviousPanelID);
                pPanel.Visible = true;
                if (fCurrentPanel != null)
                    fCurrentPanel.Visible = false;
                fCurrentPanel = pPanel;
                PreviousBtn.Enabled = !string.IsNullOrEmpty(fCurrentPanel.PreviousPanelID);
                NextBtn.Enabled = fCurrentPanel.Validate() && GetNextPanel(fCurrentPanel.NextPanelID) != null;

            } else
                return;
        }

        private void PreviousBtn_Click(object sender, EventArgs e)
        {
            TryPrevPanel();
        }

        /// <summary>
        /// Called when the Next button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextBtn_Click(object sender, EventArgs e)
        {
            TryNextPanel();
        }
        /// <summary>
        /// Called by the panel after it validates itself to enable or disable the button.
        /// </summary>
        /// <param name="pEnable"></param>
        public void UpdateNextButton(bool pEnable)
        {
            // Panels call this directly, which overrides the chain check that TryNextPanel made
            // when the panel was shown.
            NextBtn.Enabled = pEnable;
        }
    }
}
