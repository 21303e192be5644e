/*
 * Wizard page view model that holds a single entity of type TEntity on top of the collection page
 * base. When the page parameter changes, the entity is looked up from it. Deleting asks the user
 * first, then deletes and commits the entity through the unit of work.
 */
using System.Windows;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Xpo;

namespace sytevel.Client.Core.ui.Wizard.ViewModel
{
    public abstract class
        EntityCollectionWizardPageViewModel<TEntity, TCollectionEntity> : EntityCollectionWizardPageViewModel<
        TCollectionEntity>, ISupportEntityViewModel, ISupportEntityCollectionViewModel<TEntity, TCollectionEntity>
        where TEntity : class, IEntity
        where TCollectionEntity : class, IEntity
    {
        public virtual TEntity Entity { get; protected set; }

        public override void Delete()
        {
            // Any answer other than Yes, including closing the message box, leaves the entity
            // untouched.
            if (MessageBoxService.Show(string.Format("Soll das Objekt '{0}' gelöscht werden?",Entity.DisplayCaption), "Frage",
                MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            UnitOfWork.Delete(Entity);
            UnitOfWork.CommitChanges();
            // Clearing the entity makes CanDelete return false, so the same object cannot be
            // deleted twice.
            Entity = null;
        }

        public override bool CanDelete()
        {
            if (Entity == null)
                return false;

            // Objects the unit of work has not yet saved cannot be deleted.
            return !UnitOfWork.IsNewObject(Entity);
        }

        protected override void OnParameterChanged()
        {
            base.OnParameterChanged();
            Entity = this.GetEntityByParameter<TEntity>();
        }

        protected virtual void OnEntityChanged()
        {
            UpdateCaption();
        }

        #region Privat methods

        private void UpdateCaption()
        {
            // The caption shows the entity's display caption and is cleared when no entity is set.
            if (Entity != null) 
                Caption = Entity.DisplayCaption;
            else
                Caption = null;
        }

        #endregion

        IEntity ISupportEntityViewModel.Entity => Entity;
    }
}
