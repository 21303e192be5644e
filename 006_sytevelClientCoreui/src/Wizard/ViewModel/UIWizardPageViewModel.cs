using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using sytevel.Client.Core.ui.ViewModel;
using sytevel.Client.Core.ui.Wizard.View;
using System;

namespace sytevel.Client.Core.ui.Wizard.ViewModel
{
    /// <summary>
    /// Base for wizard pages. The constructor finds the matching view by a naming convention, so
    /// creating a page fails when no such view exists.
    /// </summary>
    public class UIWizardPageViewModel : UIViewModel
    {
        #region Constructors

        public UIWizardPageViewModel()
        {
            try
            {
                // The name is taken from the base type. POCO view model proxies derive from the
                // declared class, so for example a generated subclass of CustomerPageViewModel
                // resolves the view "CustomerPageView". Every "Model" in the name is removed, not
                // only the last one.
                string viewName = GetType().BaseType.Name.Replace("Model", "");

                // View finden
                object view = ViewLocator.Default.ResolveView(viewName);
                if (view == null)
                {
                    throw new InvalidOperationException(string.Format("Das View-Objekt '{0}' für die ViewModel Klasse '{1}' kann nicht aufgelöst werden.", viewName, GetType()));
                }
                // Wizard navigation depends on the view implementing IWizardPageView, so a view of
                // any other type is rejected here instead of failing later.
                if (!(view is IWizardPageView))
                {
                    throw new InvalidOperationException(string.Format("Das View-Objekt '{0}' für die ViewModel Klasse '{1}' implementiert nicht das Interface IWizardPageView.", viewName, GetType()));
                }
                this.View = view as IWizardPageView;
            }
            catch (Exception)
            {
                // The catch only rethrows, so resolution errors reach whoever creates the view
                // model.
                throw;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Returns a formatted caption text.
        /// </summary>
        public virtual string Caption { get; protected set; }

        /// <summary>
        /// Returns the Wizard view that is associated with this view model.
        /// </summary>
        public virtual IWizardPageView View { get; protected set; }

        /// <summary>
        /// Gets or sets instructions for the wizard step. Normally used to explain what the user must 
        /// do on this step to proceed to the next step.
        /// </summary>
        public virtual string Instruction { get; set; }

        /// <summary>
        /// Gets or sets a unique identifier for this wizard step. Mandatory for navigation purposes.
        /// </summary>
        public virtual string PageKey { get; set; }

        /// <summary>
        ///  Gets or sets the key of the step that precedes the current step. A value of null (Nothing in 
        ///  Visual Basic) for this property marks the current step as the starting point of a wizard.
        /// </summary>
        public virtual string PreviousPageKey { get; set; }

        /// <summary>
        /// Gets or sets the key of the step that follows the current step. A value of null (Nothing in 
        /// Visual Basic) for this property marks the current step as the ending point of a wizard.
        /// </summary>
        public virtual string NextPageKey { get; set; }

        /// <summary>
        /// Gets or sets the ordinal number of this wizard step. Employed to calculate the PageNo and 
        /// PageCount attributes of the wizard title.
        /// </summary>
        public virtual int PageNo { get; set; }

        /// <summary>
        /// Gets or sets the total number of steps in your wizard. Employed to calculate the PageNo and 
        /// PageCount attributes of the wizard title.
        /// </summary>
        public virtual int PageCount { get; set; }
        #endregion Properties
    }
}
