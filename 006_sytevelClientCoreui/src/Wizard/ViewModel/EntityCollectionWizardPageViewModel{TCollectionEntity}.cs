using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpo;
using NLog;
using sytevel.Client.Core.ui.ComponentModel;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.Services;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Collections;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace sytevel.Client.Core.ui.Wizard.ViewModel
{
    /// <summary>
    /// Base for wizard pages that list entities of one type. The page borrows the parent's unit of
    /// work rather than owning one, so Save commits the parent's whole session.
    /// </summary>
    public abstract class EntityCollectionWizardPageViewModel<TCollectionEntity>
        : UIWizardPageViewModel, ISupportEntityCollectionViewModel<TCollectionEntity>, ISortingProvider, IXPSessionProvider
        where TCollectionEntity : class, IEntity
    {
        #region Fields

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled lazily from the parent on first access to UnitOfWork; it stays null in design
        /// mode or when no parent entity view model is found.
        /// </summary>
        private UnitOfWork unitOfWork;

        #endregion Fields

        #region Members

        protected abstract Task RefreshAsync();

        #endregion Members

        #region Constructors

        public EntityCollectionWizardPageViewModel()
        {
            Sorting = new ObservableCollection<SortingInfo>();
            SelectedEntities = new DataBindingList<TCollectionEntity>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets if the data is refreshed by the ViewModel.
        /// </summary>
        public virtual bool IsRefreshing { get; protected set; }

        /// <summary>
        /// Gets or sets the unfiltered, unsorted list of all entities in the collection.
        /// </summary>
        private IList<TCollectionEntity> EntityCollection { get; set; }

        /// <summary>
        /// Gets the default collection sorting.
        /// </summary>
        public ObservableCollection<SortingInfo> Sorting { get; private set; }

        /// <summary>
        /// Gets the list of entities shown by the page.
        /// </summary>
        public virtual IDataBindingList<TCollectionEntity> Collection { get; protected set; }

        /// <summary>
        /// Gets or sets the list of entities selected in the Collection.
        /// </summary>
        public virtual IDataBindingList<TCollectionEntity> SelectedEntities { get; set; }

        /// <summary>
        /// Gets or sets the single selected entity.
        /// </summary>
        public virtual TCollectionEntity SelectedEntity { get; set; }

        #endregion Properties

        #region Command Methods

        /// <summary>
        /// Saves changes to the underlying storage.
        /// </summary>
        public virtual void Save()
        {
            // Skips the commit while the session is already saving, so a second Save during a
            // commit does nothing instead of starting another commit.
            if (UnitOfWork != null && !UnitOfWork.IsObjectsSaving)
            {
                UnitOfWork.CommitChanges();
            }
        }

        /// <summary>
        /// Indicates if the Save method can be executed.
        /// </summary>
        /// <returns>The action availability.</returns>
        public virtual bool CanSave()
        {
            return UnitOfWork != null && !UnitOfWork.IsObjectsSaving;
        }

        /// <summary>
        /// Deletes the selected entities. The default implementation does nothing.
        /// </summary>
        public virtual void Delete()
        {
        }

        /// <summary>
        /// Indicates that the entity can be deleted.  This method can be overridden if more complex logic
        /// is required when determining whether an entity can be deleted.
        /// </summary>
        /// <returns>The false.</returns>
        public virtual bool CanDelete()
        {
            // Deletion stays disabled unless a derived page overrides both Delete and CanDelete.
            return false;
        }

        /// <summary>
        /// Restores the default collection sorting specified by the ApplyDefaultSorting method.
        /// The RestoreDefaultSortingCommand property returns an instance of the RestoreDefaultSorting command.
        /// </summary>
        public void RestoreDefaultSorting()
        {
            ApplyDefaultSorting();
        }

        /// <summary>
        /// Indicates if the RestoreDefaultSorting method can be executed. The RestoreDefaultSortingCommand
        /// property returns an instance of the RestoreDefaultSorting command.
        /// </summary>
        /// <returns><c>true</c> if a sorting is defined.</returns>
        public bool CanRestoreDefaultSorting()
        {
            return Sorting != null && Sorting.Count > 0;
        }

        #endregion Command Methods

        #region Methods

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // The default sorting is applied on every load, so sorting the user changed is reset
            // when the page loads again.
            ApplyDefaultSorting();
        }

        protected virtual void ApplyDefaultSorting()
        {
            // Derived pages call the base first and then AddSorting, because AddSorting rejects a
            // field that is already in the list.
            Sorting.Clear();
        }

        protected void AddSorting(string propertyName, ListSortDirection sortOrder)
        {
            // A field may appear at most once, for example adding "Name" twice throws instead of
            // creating two sort levels.
            ExceptionFactory.ThrowIf(Sorting.Where((info) => info.FieldName == propertyName).Count() > 0, "Es existiert bereits ein Sortierobjekt für die Eigenschaft '{0}' in der Auflistung.", propertyName);

            Sorting.Add(new SortingInfo(propertyName, sortOrder));
        }

        /// <summary>
        /// Executes an action that reloads the collection in a background thread pool thread.
        /// </summary>
        /// <param name="action">action to execute</param>
        /// <param name="progressMessage">message to display to the user. If <c>null</c> then a standard message is used</param>
        /// <param name="scheduler">scheduler</param>
        /// <returns>task</returns>
        protected virtual async Task ExecuteRefreshAsync(Action action, string progressMessage, TaskScheduler scheduler = null)
        {
            // Only one refresh runs at a time, and none starts while any other progress is shown;
            // such a call returns at once without running the action.
            if (!IsRefreshing && !IsProgressVisible)
            {
                // Merken, dass der View-Model gerade Daten aktualisiert
                IsRefreshing = true;

                // Statusmeldung setzen
                if (string.IsNullOrEmpty(progressMessage))
                {
                    progressMessage = "Bitte warten ...";
                }
                ProgressMessage = progressMessage;
                IsProgressVisible = true;
                ((ISupportCollectionViewModel)this).BeginUpdate();

                // CancellationTokenSource für Task.Run erzeugen
                CancellationTokenSource = new CancellationTokenSource();

                // Merken des SelectedEntity - es wird nach dem neuen Lesen wieder auf den mit SelectedEntity.Identity gleichen Wert gesetzt
                string selectedIdentity = SelectedEntity?.Identity;

                // Bereits vorhandene Collelction/SelectedEntities bereinigen
                (SelectedEntities as ICollection<TCollectionEntity>)?.Clear();
                // Both lists are cleared before the action runs, so during loading the view shows
                // an empty list rather than stale rows.
                (Collection as ICollection<TCollectionEntity>)?.Clear();

                try
                {
                    if (scheduler == null)
                    {
                        // The token is checked only before the action starts; once running, the
                        // action cannot see it and must finish on its own.
                        await Task.Run(() => { action.Invoke(); }, CancellationTokenSource.Token);
                    }
                    else
                    {
                        // A given scheduler, such as the UI scheduler, decides the thread the
                        // action runs on, so the action is not guaranteed to run in the
                        // background.
                        await Task.Factory.StartNew(() => { action.Invoke(); }, CancellationTokenSource.Token, TaskCreationOptions.None, scheduler);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown to the user and not rethrown, so callers awaiting the
                    // refresh never see an exception.
                    MessageBoxService.Show(ex);
                }
                finally
                {
                    ((ISupportCollectionViewModel)this).EndUpdate();

                    // Auf den Eintrag mit der gemerkten Identität setzen
                    SelectedEntity = Collection?.Where((e) => e.Identity == selectedIdentity).FirstOrDefault();
                    // The selection is restored by identity because a reload creates new objects,
                    // so reference equality would never match. If the old entity is gone, or
                    // nothing was selected, the first row is selected, or null on an empty list.
                    if (SelectedEntity == null)
                    {
                        // Sonst auf den ersten Eintrag in der Collection setzen
                        SelectedEntity = Collection?.FirstOrDefault();
                    }

                    // These are reset in the finally block, so a failed action still clears the
                    // busy state and allows the next refresh.
                    CancellationTokenSource = null;
                    IsProgressVisible = false;
                    IsRefreshing = false;
                }
            }
        }

        /// <summary>
        /// Executes a action in the background thread pool thread specified by the given function.
        /// </summary>
        /// <typeparam name="TResult">Result</typeparam>
        /// <param name="function">function to execute</param>
        /// <param name="progressMessage">message to display to the user. If <c>null</c> then a standard message is used</param>
        /// <param name="scheduler">scheduler</param>
        /// <returns>task</returns>
        protected override async Task<TResult> ExecuteAsync<TResult>(Func<TResult> function, string progressMessage, TaskScheduler scheduler = null)
        {
            // If progress is already shown, the function is skipped and default(TResult) is
            // returned, so callers cannot tell a skipped call from a real default result.
            TResult result = default;
            bool started = false;

            try
            {
                if (!IsProgressVisible)
                {
                    // Statusmeldung setzen
                    if (string.IsNullOrEmpty(progressMessage))
                    {
                        progressMessage = "Bitte warten ...";
                    }
                    ProgressMessage = progressMessage;
                    IsProgressVisible = true;
                    ((ISupportCollectionViewModel)this).BeginUpdate();
                    started = true;

                    // CancellationTokenSource für Task.Run erzeugen
                    CancellationTokenSource = new CancellationTokenSource();

                    if (scheduler == null)
                    {
                        result = await Task.Run(() =>
                        {
                            return function.Invoke();
                        },
                        CancellationTokenSource.Token);
                    }
                    else
                    {
                        result = await Task.Factory.StartNew(() =>
                        {
                            return function.Invoke();
                        },
                        CancellationTokenSource.Token,
                        TaskCreationOptions.None,
                        scheduler);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxService.Show(ex);
            }
            finally
            {
                if (started)
                {
                    ((ISupportCollectionViewModel)this).EndUpdate();

                    // Only the progress shown by this call is hidden here.
                    CancellationTokenSource = null;
                    IsProgressVisible = false;
                }
            }
            return result;
        }

        #endregion Methods

        #region ICollectionViewModel Properties

        System.Type ISupportCollectionViewModel.ItemType
        {
            get { return typeof(TCollectionEntity); }
        }

        /// <summary>
        /// Update scopes nest up the parent chain, so each BeginUpdate must be paired with exactly
        /// one EndUpdate, or the lists and the parent stay suspended.
        /// </summary>
        void ISupportCollectionViewModel.BeginUpdate()
        {
            (Collection as IDataBindingList)?.BeginUpdate();
            (SelectedEntities as IDataBindingList)?.BeginUpdate();
            AsyncProcessingService?.BeginUpdate();

            if (ParentViewModel != null && ParentViewModel.IsInstanceOf(typeof(ISupportCollectionViewModel)))
            {
                this.GetParentViewModel<ISupportCollectionViewModel>()?.BeginUpdate();
            }

            logger.Trace("ICollectionViewModel.BeginUpdate() - Collection: '{0}', SelectedEntities: '{1}', AsyncProcessingService: '{2}'", Collection, SelectedEntities, AsyncProcessingService);
        }

        void ISupportCollectionViewModel.EndUpdate(bool skipRefresh)
        {
            (Collection as IDataBindingList)?.EndUpdate();
            (SelectedEntities as IDataBindingList)?.EndUpdate();
            AsyncProcessingService?.EndUpdate();

            // The collection is refreshed after its update scope ends, so a caller that knows
            // nothing changed can skip the refresh.
            if (!skipRefresh)
            {
                (Collection as IDataBindingList)?.Refresh();
            }

            if (ParentViewModel != null && ParentViewModel.IsInstanceOf(typeof(ISupportCollectionViewModel)))
            {
                this.GetParentViewModel<ISupportCollectionViewModel>()?.EndUpdate();
            }

            logger.Trace("ICollectionViewModel.EndUpdate() - Collection: '{0}', SelectedEntities: '{1}', AsyncProcessingService: '{2}'", Collection, SelectedEntities, AsyncProcessingService);
        }

        #endregion ICollectionViewModel Properties

        #region IXPSessionProvider.Session Property

        /// <summary>
        /// This exposes the parent's unit of work as the session, so objects created through this
        /// provider belong to the parent's transaction.
        /// </summary>
        Session IXPSessionProvider.Session
        {
            get { return UnitOfWork; }
        }

        #endregion IXPSessionProvider.Session Property

        #region UnitOfWork Properties

        /// <summary>
        /// Indicates whether the collection is empty.
        /// </summary>
        public virtual bool IsEmpty
        {
            // A collection not yet created counts as empty, so the view can bind this before
            // UnitOfWork has been touched.
            get { return Collection == null ? true : Collection.Count() == 0; }
        }

        public UnitOfWork UnitOfWork
        {
            get
            {
                // The first read also creates EntityCollection and Collection, so Collection stays
                // null until something reads UnitOfWork. The lists are built even when no parent
                // is found and the session is null.
                if (!this.IsInDesignMode() && unitOfWork == null)
                {
                    // Get the Session object from the parent Detail form
                    this.unitOfWork = this.GetParentViewModel<ISupportEntityViewModel>()?.UnitOfWork;

                    // Create the XPCollection holding unfiltered entities
                    this.EntityCollection = new XPCollection<TCollectionEntity>(this.unitOfWork, false);

                    // Create the list holding the displayed entities
                    this.Collection = new EntityBindingList<TCollectionEntity>(EntityCollection);
                }
                return this.unitOfWork;
            }
        }

        #endregion UnitOfWork Properties

        #region IDisposable Members

        /// <summary>
        /// Performs the disposing of the current view model.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Only the references are dropped. The unit of work belongs to the parent and is left
            // for the parent to dispose.
            EntityCollection = null;
            Collection = null;
            SelectedEntities = null;

            logger.Trace("disposed '{0}'", this);
        }

        #endregion IDisposable Members
    }

    /// <summary>
    /// Base for wizard pages that edit a single entity. Like the collection page, it uses the
    /// parent's unit of work and never creates its own.
    /// </summary>
    public abstract class EntityWizardPageViewModel<TEntity> : UIWizardPageViewModel, ISupportEntityViewModel
        where TEntity : class, IEntity
    {
        #region Fields

        private UnitOfWork unitOfWork;

        #endregion Fields

        #region Constructors

        public EntityWizardPageViewModel()
            : base()
        {
        }

        #endregion Constructors

        #region Observable Properties

        /// <summary>
        /// Returns the domain object instance. This property provides access to the view model's primary entity.
        /// </summary>
        public virtual TEntity Entity { get; protected set; }

        #endregion Observable Properties

        #region Overrides

        protected override void OnParameterChanged()
        {
            base.OnParameterChanged();

            // The entity is resolved again each time the parameter changes, so Entity follows the
            // parameter the page was given last.
            Entity = this.GetEntityByParameter<TEntity>();
        }

        protected virtual void OnEntityChanged()
        {
        }

        #endregion Overrides

        #region ISupportEntityViewModel.Entity Property

        IEntity ISupportEntityViewModel.Entity
        {
            get { return Entity; }
        }

        #endregion ISupportEntityViewModel.Entity Property

        #region ISupportUnitOfWorkViewModel.UnitOfWork Property

        public UnitOfWork UnitOfWork
        {
            get
            {
                if (!this.IsInDesignMode() && unitOfWork == null)
                {
                    this.unitOfWork = this.GetParentViewModel<ISupportEntityViewModel>()?.UnitOfWork;
                }

                return this.unitOfWork;
            }
        }

        void ISupportUnitOfWorkViewModel.Save()
        {
            // Saving belongs to the owner of the unit of work, so the page refuses both Save and
            // CanSave when they are called through the interface.
            throw new NotSupportedException();
        }

        bool ISupportUnitOfWorkViewModel.CanSave()
        {
            throw new NotSupportedException();
        }

        #endregion ISupportUnitOfWorkViewModel.UnitOfWork Property
    }

    /// <summary>
    /// Represents a wizard view model that provides an entity and the unit of work it belongs to.
    /// </summary>
    /// <typeparam name="TResult">Result of the wizard</typeparam>
    /// <typeparam name="TEntity">Type of the entity</typeparam>
    public abstract class EntityWizardViewModel<TResult, TEntity> : UIWizardViewModel<TResult>, ISupportEntityViewModel
        where TEntity : class, IEntity
    {
        #region Fields

        private UnitOfWork unitOfWork;

        #endregion Fields

        #region Members

        /// <summary>
        /// Creates the unit of work used by the wizard.
        /// </summary>
        /// <returns>unit of work</returns>
        protected abstract UnitOfWork CreateUnitOfWork();

        #endregion Members

        #region Constructors

        public EntityWizardViewModel()
        {
        }

        #endregion Constructors

        #region Observable Properties

        /// <summary>
        /// Returns the domain object instance. This property provides access to the view model's primary entity.
        /// </summary>
        public virtual TEntity Entity { get; protected set; }

        #endregion Observable Properties

        #region Overrides

        protected override void OnParameterChanged()
        {
            base.OnParameterChanged();

            Entity = this.GetEntityByParameter<TEntity>();
        }

        protected virtual void OnEntityChanged()
        {
        }

        #endregion Overrides

        #region ISupportEntityViewModel.Entity Property

        IEntity ISupportEntityViewModel.Entity
        {
            get { return Entity; }
        }

        #endregion ISupportEntityViewModel.Entity Property

        #region ISupportUnitOfWorkViewModel.UnitOfWork Properties

        public UnitOfWork UnitOfWork
        {
            get
            {
                if (!this.IsInDesignMode() && unitOfWork == null)
                {
                    // The wizard itself owns the session. It is created once on first access, and
                    // its pages reach it through GetParentViewModel.
                    this.unitOfWork = CreateUnitOfWork();
                }

                return this.unitOfWork;
            }
        }

        void ISupportUnitOfWorkViewModel.Save()
        {
            throw new NotSupportedException();
        }

        bool ISupportUnitOfWorkViewModel.CanSave()
        {
            throw new NotSupportedException();
        }

        #endregion ISupportUnitOfWorkViewModel.UnitOfWork Properties
    }
}
