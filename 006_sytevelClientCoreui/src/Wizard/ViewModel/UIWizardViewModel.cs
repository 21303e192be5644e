using sytevel.Client.Core.ui.ViewModel;

namespace sytevel.Client.Core.ui.Wizard.ViewModel
{
    /// <summary>
    /// Base of a wizard producing a TResult; its pages reach it as their parent view model and
    /// read the result through IUIWizardViewModel.Data.
    /// </summary>
    public abstract class UIWizardViewModel<TResult> : UIViewModel, IUIWizardViewModel
    {
        public virtual TResult Result { get; protected set; }

        object IUIWizardViewModel.Data => Result;
    }
}
