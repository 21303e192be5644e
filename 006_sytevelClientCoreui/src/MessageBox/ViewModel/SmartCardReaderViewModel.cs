/*
 * POCO view model with a bindable Name; Create builds it through ViewModelSource so the generated
 * type raises change notification for the virtual property.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.ViewModel;

namespace sytevel.Client.Core.ui.MessageBox.ViewModel
{
    [POCOViewModel]
    public class SmartCardReaderViewModel : UIViewModel
    {
        public static SmartCardReaderViewModel Create()
        {
            return ViewModelSource.Create(() => new SmartCardReaderViewModel());
        }

        public SmartCardReaderViewModel() : base()
        {
        }

        public virtual string Name { get; set; }
    }
}
