/*
 * A single-entity view model whose Entity is the non-generic IEntity, with unit-of-work and save
 * members inherited.
 */
using sytevel.Common.Core.Xpo;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    public interface ISupportEntityViewModel : ISupportUnitOfWorkViewModel {
        IEntity Entity { get; }
    }
}
