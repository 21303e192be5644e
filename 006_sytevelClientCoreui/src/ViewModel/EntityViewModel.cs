/*
 * Wraps a single XPO entity of type TEntity in a view model that loads it from the navigation
 * parameter, saves it through helper extensions and deletes it after a yes/no prompt. All
 * persistence goes through one UnitOfWork. The subclass's CreateUnitOfWork builds it lazily the
 * first time the UnitOfWork property is read outside design mode. Under the DevExpress POCO
 * convention, assigning Entity calls OnEntityChanged, which refreshes Caption and raises IsEmpty.
 * Dispose releases child view models and then disposes the unit of work, unless a parent
 * unit-of-work view model holds the very same instance.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpo;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;

namespace sytevel.Client.Core.ui.ViewModel
{
    public abstract class EntityViewModel<TEntity> : UIViewModel, ISupportEntityViewModel, IXPSessionProvider where TEntity : class, IEntity
    {
        public EntityViewModel()
        {
        }

        /// <summary>
        /// Backing field for the lazily created unit of work; it stays null in design mode.
        /// </summary>
        private UnitOfWork unitOfWork = null;

        public virtual TEntity Entity { get; protected set; }

        public virtual string Caption { get; protected set; }

        public bool IsEmpty => Entity == null;

        #region Methoden

        /// <summary>
        /// Called by the UnitOfWork getter whenever the field is still null, so a null result means
        /// it is asked again on the next read.
        /// </summary>
        protected abstract UnitOfWork CreateUnitOfWork();

        #endregion Methoden

        #region Save

        public virtual void Save()
        {
            this.SaveUnitOfWorkViewModel();

            // Saving keeps the same Entity reference, so OnEntityChanged does not fire and the
            // caption has to be recomputed here.
            UpdateCaption();
        }

        public virtual bool CanSave()
        {
            return this.CanSaveUnitOfWorkViewModel();
        }

        #endregion Save

        #region Delete

        public virtual void Delete()
        {
            var result = MessageBoxService.Show($"Soll das Objekt '{Entity.DisplayCaption}' gelöscht werden?", "Frage", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Any answer other than Yes, for example No or closing the dialog, leaves the entity
            // and the unit of work untouched.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                // Entity is cleared only after the commit succeeds, so after a failure the view
                // still shows the object.
                UnitOfWork.Delete(Entity);
                UnitOfWork.CommitChanges();
                Entity = null;
            }
            catch (FaultException exception)
            {
                // Every catch branch drops the pending changes, including the queued deletion, so
                // a later commit does not repeat it, and then shows the exception.
                UnitOfWork.DropChanges();
                MessageBoxService.Show(exception);
            }
            catch (InvalidOperationException exception)
            {
                UnitOfWork.DropChanges();
                MessageBoxService.Show(exception);
            }
            catch (Exception exception)
            {
                UnitOfWork.DropChanges();
                MessageBoxService.Show(exception);
            }
        }

        public bool CanDelete()
        {
            if (Entity == null)
            {
                return false;
            }
            // An object that has never been committed is not deletable here, and the entity's own
            // CanBeDeleted rule must also agree.
            return (UnitOfWork.IsNewObject(Entity) == false) && Entity.CanBeDeleted();
        }

        #endregion Delete

        #region OnParameterChanged

        protected override void OnParameterChanged()
        {
            base.OnParameterChanged();

            // Assigning the entity resolved from the new parameter triggers OnEntityChanged, which
            // updates Caption and IsEmpty.
            Entity = this.GetEntityByParameter<TEntity>();
        }

        protected virtual void OnEntityChanged()
        {
            UpdateCaption();
            this.RaisePropertyChanged(x => x.IsEmpty);
        }

        private void UpdateCaption()
        {
            if (Entity != null)
            {
                Caption = Entity.DisplayCaption;
                return;
            }

            Caption = null;
        }

        protected override bool HasErrors()
        {
            // Errors come from the base view model or from the current entity; a null entity adds
            // none.
            if (base.HasErrors() || ((Entity != null) && Entity.HasErrors))
            {
                return true;
            }
            return false;
        }

        #endregion OnParameterChanged

        #region ISupportEntityViewModel

        IEntity ISupportEntityViewModel.Entity => Entity;

        /// <summary>
        /// XPO consumers asking for a Session get this same unit of work, so either access path
        /// creates it.
        /// </summary>
        Session IXPSessionProvider.Session => UnitOfWork;

        public UnitOfWork UnitOfWork
        {
            get
            {
                // In design mode no unit of work is created and the getter returns null.
                if (!this.IsInDesignMode() && (unitOfWork == null))
                {
                    unitOfWork = CreateUnitOfWork();
                }
                return unitOfWork;
            }
        }

        [Command(false)]
        public override void Dispose()
        {
            base.Dispose();

            // Iterates over a copy, so the loop is unaffected if disposing a child changes
            // ChildViewModels.
            foreach (var viewModel in ChildViewModels.ToList())
            {
                viewModel.Dispose();
            }

            if (Entity != null)
            {
                Entity = null;
            }

            if (UnitOfWork != null)
            {
                // When the parent is an ISupportUnitOfWorkViewModel using the same unit of work,
                // the parent keeps ownership and it is not disposed here.
                if (ParentViewModel?.IsInstanceOf(typeof(ISupportUnitOfWorkViewModel)) == true)
                {
                    var parentUnitOfWork = this.GetParentViewModel<ISupportUnitOfWorkViewModel>().UnitOfWork;
                    if (UnitOfWork.Equals(parentUnitOfWork) == true)
                    {
                        return;
                    }
                }
                UnitOfWork.Dispose();
            }
        }

        #endregion ISupportEntityViewModel
    }
}
