/*
 * Provides abstract WPF view model bases for grids of XPO entities and for dockable single-entity
 * documents. The collection base creates its UnitOfWork on first read, along with an XPCollection
 * of row entities wrapped in an EntityBindingList that the view binds to. Subclasses supply
 * CreateUnitOfWork and RefreshAsync. Reloads go through ExecuteRefreshAsync, which suspends list
 * notifications, clears the lists, runs the loading action off the UI path, then restores the
 * previous selection by Identity. The two-type variant adds one head entity resolved from the
 * navigation parameter, and changing it updates the caption and starts a refresh. The document
 * variant sets docking defaults and routes closing through a save prompt.
 */
namespace sytevel.Client.Core.ui.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections;
    using System.Linq;
    using System.Threading.Tasks;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Printing;
    using DevExpress.Xpo;
    using DevExpress.Xpf.Editors.Helpers;
    using NLog;
    using Interfaces;
    using Common.Core.Collections;
    using Common.Core.Xpo;
    using Common.Core.Xpo.Collections;
    using Common.Core.Extensions;
    using Client.Core.ui.Extensions;
    using Client.Core.ui.Services;
    using Client.Core.ui.Converters;
    using sytevel.Client.Core.ui.ComponentModel;
    using System.Linq.Expressions;
    using DevExpress.Xpo.DB;
    using System.Threading;

    /// <summary>
    /// Adds one head entity on top of the row collection, so emptiness, deletion and error checks
    /// follow that entity as well as the rows.
    /// </summary>
    public abstract class EntityCollectionViewModel<TEntity, TCollectionEntity> : EntityCollectionViewModel<TCollectionEntity>, ISupportEntityViewModel, ISupportEntityCollectionViewModel<TEntity, TCollectionEntity>
        where TEntity : class, IEntity
        where TCollectionEntity : class, IEntity
    {
        /// <summary>
        /// In a DevExpress POCO view model, assigning this runs OnEntityChanged, which updates the
        /// caption and reloads the rows.
        /// </summary>
        public virtual TEntity Entity { get; protected set; }

        /// <summary>
        /// Empty means no head entity is resolved, even if the row collection still holds items;
        /// this replaces the base rule, which looks at Collection.
        /// </summary>
        public override bool IsEmpty
        {
            get { return Entity == null; }
        }

        /// <summary>
        /// Deletes and commits at once after a Yes answer; any other answer changes nothing. Entity
        /// is used without a null check, and CanDelete returns false while it is null.
        /// </summary>
        public override void Delete()
        {
            if (MessageBoxService.Show(string.Format("Soll das Objekt '{0}' gelöscht werden?", this.Entity.DisplayCaption), "Frage", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                this.UnitOfWork.Delete(this.Entity);
                this.UnitOfWork.CommitChanges();
                // Clearing Entity afterwards makes IsEmpty true and CanDelete false.
                this.Entity = default(TEntity);
            }
        }

        /// <summary>
        /// An object that is still new in the unit of work has never been committed, so the command
        /// stays disabled until it has been saved once.
        /// </summary>
        public override bool CanDelete()
        {
            if (this.Entity == null)
                return false;

            return !this.UnitOfWork.IsNewObject(this.Entity);
        }

        /// <summary>
        /// When a refresh ends, the entity is resolved from the parameter again, which picks up any
        /// parameter change that OnParameterChanged skipped while IsRefreshing was true.
        /// </summary>
        protected void OnIsRefreshingChanged()
        {
            if (!this.IsRefreshing)
                this.Entity = this.GetEntityByParameter<TEntity>();
        }

        /// <summary>
        /// During a refresh the lookup is deferred, and OnIsRefreshingChanged performs it once
        /// IsRefreshing drops back to false.
        /// </summary>
        protected override void OnParameterChanged()
        {
            base.OnParameterChanged();

            if (!this.IsRefreshing)
                this.Entity = this.GetEntityByParameter<TEntity>();
        }

        /// <summary>
        /// The caption is set first, then every property is announced, then the reload starts.
        /// RefreshAsync is not awaited, so this returns before the rows are loaded.
        /// </summary>
        protected virtual void OnEntityChanged()
        {
            UpdateCaption();
            POCOViewModelExtensions.RaisePropertiesChanged(this);
            this.RefreshAsync();
        }

        /// <summary>
        /// A null entity clears the caption instead of keeping the previous one.
        /// </summary>
        protected void UpdateCaption()
        {
            if (Entity != null)
            {
                Caption = Entity.DisplayCaption;
            }
            else
            {
                Caption = null;
            }
        }

        /// <summary>
        /// Adds the head entity's own validation state to the base check, which already covers the
        /// rows.
        /// </summary>
        protected override bool HasErrors()
        {
            if (base.HasErrors() ||
                (Entity != null && Entity.HasErrors))
            {
                return true;
            }

            return false;
        }

        #region ISupportEntityViewModel Members

        /// <summary>
        /// Exposes the typed entity as IEntity to code that only knows the interface.
        /// </summary>
        IEntity ISupportEntityViewModel.Entity
        {
            get { return (IEntity)Entity; }
        }

        #endregion

        /// <summary>
        /// The base cleanup runs first and releases the lists and possibly the unit of work; Entity
        /// is cleared afterwards.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (Entity != null)
                Entity = default(TEntity);
        }
    }

    /// <summary>
    /// Base for grid view models over rows held in a unit of work that is created on first use.
    /// Sorting and Grouping hold field names that the view can bind to, and subclasses fill them in
    /// their ApplyDefault overrides.
    /// </summary>
    public abstract class EntityCollectionViewModel<TCollectionEntity> : UIViewModel, IXPSessionProvider, ISupportEntityCollectionViewModel<TCollectionEntity>, ISupportCollectionViewModel, ISupportUnitOfWorkViewModel
        where TCollectionEntity : class, IEntity
    {
        /// <summary>
        /// Used only for trace output in BeginUpdate and EndUpdate; each closed generic type has
        /// its own static field.
        /// </summary>
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backing field for UnitOfWork, which stays null until the property is first read outside
        /// design mode.
        /// </summary>
        private UnitOfWork unitOfWork;

        /// <summary>
        /// The selection list exists from construction, while Collection and EntityCollection stay
        /// null until UnitOfWork is read.
        /// </summary>
        public EntityCollectionViewModel()
        {
            this.Sorting = new ObservableCollection<SortingInfo>();
            this.Grouping = new ObservableCollection<string>();
            this.SelectedEntities = new DataBindingList<TCollectionEntity>();
        }

        /// <summary>
        /// True for the whole run of ExecuteRefreshAsync; while it is set, another refresh call
        /// returns at once.
        /// </summary>
        public virtual bool IsRefreshing { get; protected set; }

        /// <summary>
        /// The XPCollection bound to the unit of work. Collection wraps it, and HasErrors scans it.
        /// </summary>
        protected internal IList<TCollectionEntity> EntityCollection { get; private set; }

        public virtual string Caption { get; protected set; }

        public ObservableCollection<SortingInfo> Sorting { get; private set; }
        public ObservableCollection<string> Grouping { get; private set; }

        public virtual IDataBindingList<TCollectionEntity> Collection { get; protected set; }

        /// <summary>
        /// Cleared at the start of every refresh.
        /// </summary>
        public virtual IDataBindingList<TCollectionEntity> SelectedEntities { get; set; }

        /// <summary>
        /// After a refresh this is set again to the row with the same Identity, or to the first
        /// row.
        /// </summary>
        public virtual TCollectionEntity SelectedEntity { get; set; }

        /// <summary>
        /// Empty hooks for subclasses, named after the POCO change callbacks of SelectedEntity.
        /// </summary>
        protected virtual void OnSelectedEntityChanging(TCollectionEntity newValue)
        {
        }

        protected virtual void OnSelectedEntityChanged(TCollectionEntity oldValue)
        {
        }

        #region Commands

        public virtual void Save()
        {
            this.SaveUnitOfWorkViewModel();
        }

        public virtual bool CanSave()
        {
            return this.CanSaveUnitOfWorkViewModel();
        }

        /// <summary>
        /// The base class has no head entity, so deletion is off; the two-type subclass overrides
        /// both members.
        /// </summary>
        public virtual void Delete()
        {
        }

        public virtual bool CanDelete()
        {
            return false;
        }

        /// <summary>
        /// Marks the selected row as deleted in the unit of work and removes it from the bound
        /// list. No commit happens here, so the deletion is stored only by a later save.
        /// </summary>
        public virtual void DeleteCollectionEntity()
        {
            if (UnitOfWork != null && SelectedEntity != null)
            {
                if (MessageBoxService.Show(string.Format("Soll das Objekt '{0}' wirklich gelöscht werden?", this.SelectedEntity.DisplayCaption), "Frage", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    this.UnitOfWork.Delete(this.SelectedEntity);
                    this.Collection.Remove(this.SelectedEntity);
                }
            }
        }

        /// <summary>
        /// Disabled by default; subclasses decide when a row may be deleted.
        /// </summary>
        public virtual bool CanDeleteCollectionEntity()
        {
            return false;
        }

        /// <summary>
        /// A new row is forwarded only after the unit of work exists. The `as` cast passes null for
        /// an entity of another type.
        /// </summary>
        public virtual void New(NewRowEventArgs e)
        {
            if (this.EntityCollection != null && e.NewEntity != null)
            {
                this.OnNewCollectionEntity(e.NewEntity as TCollectionEntity, e.EditValue);
            }
        }
        #endregion

        #region Commands
        public void RestoreDefaultSorting()
        {
            this.ApplyDefaultSorting();
        }

        /// <summary>
        /// Enabled as soon as any sort entry exists, whether or not it matches the defaults.
        /// </summary>
        public bool CanRestoreDefaultSorting()
        {
            if (Sorting != null && Sorting.Count > 0)
                return true;

            return false;
        }
        #endregion

        #region Event Handling
        protected virtual void OnNewCollectionEntity(TCollectionEntity newEntity, object editValue)
        {
        }
        #endregion

        /// <summary>
        /// Invoked without await from OnEntityChanged in the two-type subclass.
        /// </summary>
        protected abstract Task RefreshAsync();
        /// <summary>
        /// Called once, on the first read of UnitOfWork outside design mode.
        /// </summary>
        protected abstract UnitOfWork CreateUnitOfWork();

        /// <summary>
        /// A single row with HasErrors makes the whole view model report errors.
        /// </summary>
        protected override bool HasErrors()
        {
            if (base.HasErrors() ||
                (this.EntityCollection != null && this.EntityCollection.Where(e => e.HasErrors).Count() > 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Defaults are applied on every load, replacing whatever sorting or grouping the lists
        /// held.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.ApplyDefaultSorting();
            this.ApplyDefaultGrouping();
        }

        /// <summary>
        /// The base only clears the list; overrides call it and then add entries through
        /// AddSorting.
        /// </summary>
        protected virtual void ApplyDefaultSorting()
        {
            this.Sorting.Clear();
        }

        protected virtual void ApplyDefaultGrouping()
        {
            this.Grouping.Clear();
        }

        /// <summary>
        /// Example: AddSorting("Name", Ascending) followed by AddSorting("Name", Descending) is
        /// refused on the second call, because an entry with FieldName "Name" already exists.
        /// </summary>
        protected void AddSorting(string propertyName, ListSortDirection sortOrder)
        {
            ExceptionFactory.ThrowIf(this.Sorting.Where(info => info.FieldName == propertyName).Count() > 0,
                "Es existiert bereits ein Sortierobjekt für die Eigenschaft '{0}' in der Auflistung.", propertyName);

            this.Sorting.Add(new SortingInfo(propertyName, sortOrder));
        }

        /// <summary>
        /// Same duplicate rule as AddSorting, matching on the plain field name.
        /// </summary>
        protected void AddGrouping(string propertyName)
        {
            ExceptionFactory.ThrowIf(this.Grouping.Contains(propertyName),
                "Es existiert bereits ein Gruppierungsobjekt für die Eigenschaft '{0}' in der Auflistung.", propertyName);

            this.Grouping.Add(propertyName);
        }

        /// <summary>
        /// Calls made while a refresh or any progress display is active are dropped, not queued.
        /// The action must fill the lists itself, because they are emptied before it runs.
        /// </summary>
        protected virtual async Task ExecuteRefreshAsync(Action action, string progressMessage, TaskScheduler scheduler = null)
        {
            string selectedIdentity = null;

            if (this.IsRefreshing || this.IsProgressVisible)
                return;

            try
            {
                this.IsRefreshing = true;
                if (string.IsNullOrEmpty(progressMessage))
                {
                    progressMessage = "Bitte warten ...";
                }
                this.ProgressMessage = progressMessage;
                this.IsProgressVisible = true;

                // The short await lets the UI show the progress message before the lists are
                // suspended and cleared.
                await Task.Delay(5);

                ((ISupportCollectionViewModel)this).BeginUpdate();
                this.CancellationTokenSource = new CancellationTokenSource();

                // Records the selected row's Identity before clearing. Example: if the row with
                // Identity "42" was selected and a row with that Identity is reloaded, it becomes
                // selected again; otherwise the first row is chosen, or null when nothing was
                // loaded.
                selectedIdentity = this.SelectedEntity?.Identity;
                (this.SelectedEntities as ICollection<TCollectionEntity>)?.Clear();
                (this.Collection as ICollection<TCollectionEntity>)?.Clear();

                // Without a scheduler the action runs on a thread-pool thread; a given scheduler
                // decides the thread instead.
                if (scheduler == null)
                {
                    await Task.Run(() => { action(); }, this.CancellationTokenSource.Token);
                }
                else
                {
                    await Task.Factory.StartNew(() => { action(); }, this.CancellationTokenSource.Token, TaskCreationOptions.None, scheduler);
                }
            }
            catch (Exception ex)
            {
                // Errors, including cancellation before the task starts, are shown in a message
                // box and not rethrown, so callers always see the task complete.
                this.MessageBoxService.Show(ex);
            }
            finally
            {
                ((ISupportCollectionViewModel)this).EndUpdate();
                // EndUpdate has already resumed and refreshed the lists, so the lookup sees the
                // reloaded rows.
                this.SelectedEntity = this.Collection?.Where(e => e.Identity == selectedIdentity).FirstOrDefault();
                if (this.SelectedEntity == null)
                    this.SelectedEntity = this.Collection?.FirstOrDefault();

                this.CancellationTokenSource = null;
                this.IsProgressVisible = false;
                // IsRefreshing is reset last, so in the two-type subclass the deferred entity
                // lookup runs after everything else is restored.
                this.IsRefreshing = false;
                // IsEmpty is computed, so it needs an explicit notification after the rows change.
                this.RaisePropertyChanged(x => x.IsEmpty);
            }
        }
        
        #region ISupportAsyncProcessingService Members
        /// <summary>
        /// Works like ExecuteRefreshAsync, but it leaves the lists and selection alone, does not
        /// set IsRefreshing, and returns the function's value. It returns default(TResult) if
        /// progress is already visible or the function throws.
        /// </summary>
        protected override async Task<TResult> ExecuteAsync<TResult>(Func<TResult> function, string progressMessage, TaskScheduler scheduler = null)
        {
            TResult result = default(TResult);

            if (this.IsProgressVisible)
                return result;

            try
            {
                if (string.IsNullOrEmpty(progressMessage))
                {
                    progressMessage = "Bitte warten ...";
                }

                this.ProgressMessage = progressMessage;
                this.IsProgressVisible = true;

                ((ISupportCollectionViewModel)this).BeginUpdate();
                this.CancellationTokenSource = new CancellationTokenSource();
                if (scheduler == null)
                {
                    result = await Task.Run(() => { return function(); }, this.CancellationTokenSource.Token);
                }
                else
                {
                    result = await Task.Factory.StartNew(() => { return function(); }, this.CancellationTokenSource.Token, TaskCreationOptions.None, scheduler);
                }
            }
            catch (Exception ex)
            {
                this.MessageBoxService.Show(ex);
            }
            finally
            {
                ((ISupportCollectionViewModel)this).EndUpdate();
                this.CancellationTokenSource = null;
                this.IsProgressVisible = false;
            }

            return result;
        }

        #endregion //ISupportAsyncProcessingService Members        

        #region ISupportCollectionViewModel Members
        /// <summary>
        /// The session is the unit of work itself, so reading it creates the unit of work if none
        /// exists.
        /// </summary>
        Session IXPSessionProvider.Session
        {
            get { return this.UnitOfWork; }
        }

        Type ISupportCollectionViewModel.ItemType
        {
            get { return typeof(TCollectionEntity); }
        }

        /// <summary>
        /// Suspends notifications on both lists and on the async service. Each call must be matched
        /// by EndUpdate, which both execute methods do in finally.
        /// </summary>
        void ISupportCollectionViewModel.BeginUpdate()
        {
            this.Collection?.BeginUpdate();
            this.SelectedEntities?.BeginUpdate();

            this.AsyncProcessingService?.BeginUpdate();

            EntityCollectionViewModel<TCollectionEntity>.logger.Trace("ICollectionViewModel.BeginUpdate() - Collection: '{0}', SelectedEntities: '{1}', AsyncProcessingService: '{2}'", this.Collection, this.SelectedEntities, this.AsyncProcessingService);
        }

        /// <summary>
        /// Unless skipRefresh is set, the bound list is refreshed after resuming; both execute
        /// methods use the default and always refresh.
        /// </summary>
        void ISupportCollectionViewModel.EndUpdate(bool skipRefresh = false)
        {
            this.Collection?.EndUpdate();
            this.SelectedEntities?.EndUpdate();

            this.AsyncProcessingService?.EndUpdate();

            if (!skipRefresh)
            {
                this.Collection?.Refresh();
            }

            EntityCollectionViewModel<TCollectionEntity>.logger.Trace("ICollectionViewModel.EndUpdate() - Collection: '{0}', SelectedEntities: '{1}', AsyncProcessingService: '{2}'", this.Collection, this.SelectedEntities, this.AsyncProcessingService);
        }

        #endregion
        
        #region ISupportCollectionViewModel Members

        /// <summary>
        /// A missing Collection counts as empty, which is the case before UnitOfWork is first read.
        /// </summary>
        public virtual bool IsEmpty
        {
            get
            {
                return Collection == null || Collection.Count() == 0;
            }
        }
        #endregion

        /// <summary>
        /// The first read creates the unit of work, the XPCollection over it and the binding list
        /// in one step, so Collection is null until then. In design mode nothing is created and
        /// null is returned.
        /// </summary>
        public UnitOfWork UnitOfWork
        {
            get
            {
                if (!this.IsInDesignMode() && unitOfWork == null)
                {
                    this.unitOfWork = this.CreateUnitOfWork();
                    this.EntityCollection = new XPCollection<TCollectionEntity>(unitOfWork, false);
                    this.Collection = new EntityBindingList<TCollectionEntity>(this.EntityCollection);
                }

                return this.unitOfWork;

            }
        }

        /// <summary>
        /// Children are disposed from a copy of the list, so changes to ChildViewModels during
        /// disposal do not break the loop.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            foreach (var vm in this.ChildViewModels.ToList())
            {
                vm.Dispose();
            }

            this.EntityCollection = null;
            this.Collection = null;
            this.SelectedEntities = null;

            if (this.UnitOfWork != null)
            {
                // The unit of work is disposed only if it is not shared. That is the case when
                // there is no parent, the parent does not support ISupportUnitOfWorkViewModel, or
                // the parent's unit of work is a different instance.
                if ((this.ParentViewModel == null) || !this.ParentViewModel.IsInstanceOf(typeof(ISupportUnitOfWorkViewModel)) || !this.unitOfWork.Equals(this.GetParentViewModel<ISupportUnitOfWorkViewModel>().UnitOfWork))
                {
                    this.unitOfWork.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Dockable document around a single entity. The constructor sets the docking and caption
    /// defaults, which subclass constructors can change after it runs.
    /// </summary>
    public abstract class EntityDocumentViewModel<TEntity> : EntityViewModel<TEntity>, IDocumentContent, IUIDocumentViewModel
        where TEntity : class, IEntity
    {
        public EntityDocumentViewModel()
        {
            this.Default();
        }

        private void Default()
        {
            this.AllowActivate = true;
            this.AllowClose = true;
            this.AllowContextMenu = true;
            this.AllowDock = true;
            this.AllowDrag = true;
            this.AllowDrop = true;
            // Floating and the pin button are the only features switched off by default.
            this.AllowFloat = false;
            this.AllowHide = true;
            this.AllowMaximize = true;
            this.AllowMinimize = true;
            this.AllowMove = true;
            this.AllowRename = true;
            this.AllowRestore = true;
            this.AllowSelection = true;
            this.AllowSizing = true;
            // The caption shows the runtime type name until an entity sets it.
            this.Caption = GetType().Name;
            this.CaptionImage = null;
            this.ShowBorder = true;
            this.ShowCaption = true;
            this.ShowCaptionImage = true;
            this.ShowCloseButton = true;
            this.ShowPinButton = false;
            this.ShowControlBox = true;
        }

        public virtual string RibbonBarContext { get; protected set; }

        public virtual bool AllowActivate { get; protected set; }
        public virtual bool AllowClose { get; protected set; }
        public virtual bool AllowContextMenu { get; protected set; }
        public virtual bool AllowDock { get; protected set; }
        public virtual bool AllowDrag { get; protected set; }
        public virtual bool AllowDrop { get; protected set; }
        public virtual bool AllowFloat { get; protected set; }
        public virtual bool AllowHide { get; protected set; }
        public virtual bool AllowMaximize { get; protected set; }
        public virtual bool AllowMinimize { get; protected set; }
        public virtual bool AllowMove { get; protected set; }
        public virtual bool AllowRename { get; protected set; }
        public virtual bool AllowRestore { get; protected set; }
        public virtual bool AllowSelection { get; protected set; }
        public virtual bool AllowSizing { get; protected set; }
        public virtual bool ShowBorder { get; protected set; }
        public virtual bool ShowCaption { get; protected set; }
        public virtual bool ShowCaptionImage { get; protected set; }
        public virtual bool ShowCloseButton { get; protected set; }
        public virtual bool ShowControlBox { get; protected set; }
        public virtual bool ShowPinButton { get; protected set; }

        public virtual ImageSource CaptionImage { get; protected set; }

        #region Event Handling

        /// <summary>
        /// Title mirrors Caption, so it needs its own notification whenever Caption changes.
        /// </summary>
        protected virtual void OnCaptionChanged()
        {
            this.RaisePropertyChanged(x => x.Title);
        }

        #endregion // Event Handling

        public virtual string LayoutSettingsId { get; protected set; }

        public override bool CanSave()
        {
            return base.CanSave();
        }

        /// <summary>
        /// The document closes itself when Entity is null after the base deletion; if the deletion
        /// did not happen, it stays open.
        /// </summary>
        public override void Delete()
        {
            base.Delete();
            if (this.Entity == null)
                this.Close();
        }

        /// <summary>
        /// Returns true when closing may go on: nothing to save, Yes after saving, or No. Cancel,
        /// or any other result, returns false and keeps the document open.
        /// </summary>
        protected virtual bool TryClose()
        {
            if (!this.CanSave())
                return true;

            MessageBoxResult result = MessageBoxService.Show("Sollen die Änderungen gespeichert werden?", "Frage", System.Windows.MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                this.Save();
                return true;
            }

            if (result == MessageBoxResult.No)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the tab icon and the active document Id before the base method reloads. The Id is
        /// written only when the active document holds this view model.
        /// </summary>
        protected override void OnEntityChanged()
        {
            if (this.Entity != null)
            {
                var main = this.GetParentViewModel<UIMainViewModel>();
                if (main != null && main.ActiveDocument != null && main.ActiveDocument.Content == this)
                {
                    main.ActiveDocument.Id = this.Entity.Identity;
                }

                // The icon name is the entity's image string plus "_16x16", and the image is
                // resized to 16 by 16 pixels.
                CaptionImage = ImageSourceExtensions.GetImage($"{Entity.DisplayImageSourceString}_16x16").CreateResizedImage(16, 16);
            }

            base.OnEntityChanged();
        }

        #region IDocumentContent Members

        /// <summary>
        /// With force true, a disabled AllowClose is switched on and stays on. TryClose can still
        /// refuse, and true is returned only when the owner was asked to close the document.
        /// </summary>
        public bool Close(bool force = true)
        {
            bool closed = false;
            if ((!AllowClose) & (force == true))
            {
                AllowClose = true;
            }
            if (AllowClose && TryClose())
            {
                DocumentOwner.Close(this, force);
                closed = true;
            }

            return closed;
        }

        /// <summary>
        /// Running work is cancelled before the save prompt. If the user cancels the prompt,
        /// e.Cancel stops the close. With AllowClose false, this method neither prompts nor
        /// cancels.
        /// </summary>
        public virtual void OnClose(CancelEventArgs e)
        {
            if (this.CancellationTokenSource != null)
            {
                this.CancellationTokenSource.Cancel();
            }

            if (this.AllowClose)
            {
                if (TryClose())
                {
                    this.GetParentViewModel<IMainViewModel>().OnDocumentClosed(this);
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Called when the host destroys the document; it disposes the view model, including its
        /// unit of work unless that is shared with the parent.
        /// </summary>
        public virtual void OnDestroy()
        {
            this.Dispose();
        }

        #endregion

        #region IUIDocumentViewModel Members

        /// <summary>
        /// Typed as object for the document host and always equal to Caption.
        /// </summary>
        public object Title
        {
            get { return Caption; }
        }

        #endregion

        #region IDocumentContent Members

        /// <summary>
        /// Set by the document host; Close calls it without a null check.
        /// </summary>
        public IDocumentOwner DocumentOwner { get; set; }

        #endregion
    }

}
