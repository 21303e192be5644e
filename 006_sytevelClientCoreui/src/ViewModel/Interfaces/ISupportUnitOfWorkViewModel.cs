/*
 * Gives a view model a DevExpress XPO UnitOfWork, a save operation and a query for whether saving
 * is possible.
 */
using DevExpress.Xpo;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    public interface ISupportUnitOfWorkViewModel : IUIViewModel {
        UnitOfWork UnitOfWork { get; }
        bool CanSave();
        void Save();
    }
}
