/*
 * Base view models for a bindable list of TCollectionData items, with selection, sorting and
 * background loading. The constructor creates Sorting and SelectedItems, and builds Collection as
 * a DataBindingList from a private ObservableCollection. Subclasses implement RefreshAsync and run
 * their work through ExecuteRefreshAsync or ExecuteAsync, which run it on the thread pool or a
 * given TaskScheduler behind a progress message. Both wrap the work in BeginUpdate/EndUpdate calls
 * that also reach the async processing service and any parent collection view model, and both show
 * exceptions in a message box instead of rethrowing. The two-type variant also takes a Data object
 * from the navigation parameter when its type is TData.
 */
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.ComponentModel;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Client.Core.ui.ViewModel
{
    public abstract class UIDataCollectionViewModel<TData, TCollectionData> : UIDataCollectionViewModel<TCollectionData>, ISupportDataViewModel<TData>, ISupportDataCollectionViewModel<TData, TCollectionData>, ISortingProvider
        where TData : class
        where TCollectionData : class
    {
        public virtual TData Data { get; protected set; }

        #region OnParameterChanged

        protected override void OnParameterChanged()
        {
            base.OnParameterChanged();

            // A parameter of another type leaves Data at its previous value.
            if ((Parameter != null) && (Parameter.IsInstanceOf(typeof(TData))))
            {
                Data = Parameter as TData;
            }
        }

        #endregion OnParameterChanged
    }

    public abstract class UIDataCollectionViewModel<TCollectionData> : UIViewModel, ISupportDataCollectionViewModel<TCollectionData>, ISortingProvider
        where TCollectionData : class
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public UIDataCollectionViewModel()
        {
            // All collections are created here, so they stay non-null until Dispose sets them to
            // null.
            Sorting = new System.Collections.ObjectModel.ObservableCollection<DevExpress.Xpf.Editors.Helpers.SortingInfo>();

            SelectedItems = new DataBindingList<TCollectionData>();

            DataCollection = new System.Collections.ObjectModel.ObservableCollection<TCollectionData>();
            // The list is created once here and reloaded in place, so bindings to Collection
            // survive refreshes.
            Collection = new DataBindingList<TCollectionData>(DataCollection);
        }

        protected abstract System.Threading.Tasks.Task RefreshAsync();

        public virtual bool IsRefreshing { get; protected set; }

        private IList<TCollectionData> DataCollection { get; set; } = null;

        public virtual string Caption { get; protected set; }

        #region Sorting

        public System.Collections.ObjectModel.ObservableCollection<DevExpress.Xpf.Editors.Helpers.SortingInfo> Sorting { get; private set; }

        #endregion Sorting

        #region Collection

        public virtual IDataBindingList<TCollectionData> Collection { get; protected set; }

        public virtual IDataBindingList<TCollectionData> SelectedItems { get; set; }

        public virtual TCollectionData SelectedItem { get; set; }

        protected virtual void OnSelectedItemChanged()
        {
        }

        public void RestoreDefaultSorting()
        {
            ApplyDefaultSorting();
        }

        public bool CanRestoreDefaultSorting()
        {
            // True for any non-empty sort list, even when it already equals the defaults.
            if ((Sorting != null) && (Sorting.Count > 0))
            {
                return true;
            }
            return false;
        }

        #endregion Collection

        #region BeginAsyncProcessing

        protected virtual async System.Threading.Tasks.Task ExecuteRefreshAsync(Action action, string progressMessage, System.Threading.Tasks.TaskScheduler scheduler = null)
        {
            TCollectionData selectedItem = default(TCollectionData);

            // Refresh is skipped while another refresh or an ExecuteAsync call is showing
            // progress, so clears and fills do not interleave.
            if ((IsRefreshing == true) || (IsProgressVisible == true))
            {
                return;
            }

            try
            {
                IsRefreshing = true;

                if (string.IsNullOrEmpty(progressMessage))
                {
                    progressMessage = "Bitte warten ...";
                }
                ProgressMessage = progressMessage;

                // Order matters: the progress flag is set, then the update bracket opens, and a
                // fresh token is created for this run.
                IsProgressVisible = true;
                (this as ISupportCollectionViewModel).BeginUpdate();
                CancellationTokenSource = new System.Threading.CancellationTokenSource();

                // The selection is remembered before both lists are cleared so it can be restored
                // afterwards.
                selectedItem = SelectedItem;

                (this.SelectedItems as System.Collections.Generic.ICollection<TCollectionData>)?.Clear();
                (this.Collection as System.Collections.Generic.ICollection<TCollectionData>)?.Clear();

                if (scheduler == null)
                {
                    // The token only prevents the task from starting; if it is cancelled before
                    // then, the resulting cancellation exception is caught below and shown.
                    await System.Threading.Tasks.Task.Run(() => { action.Invoke(); }, CancellationTokenSource.Token);
                }
                else
                {
                    await System.Threading.Tasks.Task.Factory.StartNew(() => { action.Invoke(); }, CancellationTokenSource.Token, System.Threading.Tasks.TaskCreationOptions.None, scheduler);
                }
            }
            catch (Exception exception)
            {
                // Failures are shown rather than rethrown, so the returned task completes
                // normally.
                MessageBoxService.Show(exception);
            }
            finally
            {
                (this as ISupportCollectionViewModel).EndUpdate();

                // Restoration uses reference equality. If the refresh builds new object instances,
                // the old item is not found and the first item is selected, or null for an empty
                // list.
                SelectedItem = Collection?.Where(e => e == selectedItem).FirstOrDefault();

                if (SelectedItem == null)
                {
                    SelectedItem = Collection?.FirstOrDefault();
                }

                // A skipped refresh returns before the try block, so this reset only follows a
                // started refresh.
                CancellationTokenSource = null;

                IsProgressVisible = false;

                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Skipped or failed runs both return default(TResult). A Func&lt;int&gt; thus yields 0 in
        /// either case, indistinguishable from a real 0. Only IsProgressVisible is checked, not
        /// IsRefreshing.
        /// </summary>
        protected override async System.Threading.Tasks.Task<TResult> ExecuteAsync<TResult>(System.Func<TResult> function, string progressMessage, System.Threading.Tasks.TaskScheduler scheduler = null)
        {
            TResult result = default(TResult);

            if (IsProgressVisible == true)
            {
                return result;
            }

            try
            {
                if (string.IsNullOrEmpty(progressMessage))
                {
                    progressMessage = "Bitte warten ...";
                }
                ProgressMessage = progressMessage;

                IsProgressVisible = true;
                (this as ISupportCollectionViewModel).BeginUpdate();
                CancellationTokenSource = new System.Threading.CancellationTokenSource();

                if (scheduler == null)
                {
                    result = await System.Threading.Tasks.Task.Run(() => { return function.Invoke(); }, CancellationTokenSource.Token);
                }
                else
                {
                    result = await System.Threading.Tasks.Task.Factory.StartNew(() => { return function.Invoke(); }, CancellationTokenSource.Token, System.Threading.Tasks.TaskCreationOptions.None, scheduler);
                }
            }
            catch (Exception exception)
            {
                MessageBoxService.Show(exception);
            }
            finally
            {
                (this as ISupportCollectionViewModel).EndUpdate();

                // Unlike ExecuteRefreshAsync, this leaves the selection untouched and clears no
                // lists.
                CancellationTokenSource = null;

                IsProgressVisible = false;
            }

            return result;
        }

        #endregion BeginAsyncProcessing

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Loading resets the grid to the default sort order, discarding any sort the user set
            // earlier.
            ApplyDefaultSorting();
        }

        /// <summary>
        /// The base clears all entries; overrides can refill the list with AddSorting after calling
        /// it.
        /// </summary>
        protected virtual void ApplyDefaultSorting()
        {
            Sorting.Clear();
        }

        protected void AddSorting(string propertyName, System.ComponentModel.ListSortDirection sortOrder)
        {
            // Each property may appear only once; a second entry for the same field name is
            // rejected with the formatted message.
            ExceptionFactory.ThrowIf((Sorting.Where(info => info.FieldName == propertyName).Count() > 0), "Es existiert bereits ein Sortierobjekt für die Eigenschaft '{0}' in der Auflistung.", propertyName);

            Sorting.Add(new DevExpress.Xpf.Editors.Helpers.SortingInfo(propertyName, sortOrder));
        }

        #region ISupportCollectionViewModel

        System.Type ISupportCollectionViewModel.ItemType => typeof(TCollectionData);

        void ISupportCollectionViewModel.BeginUpdate()
        {
            (Collection as IDataBindingList)?.BeginUpdate();
            (SelectedItems as IDataBindingList)?.BeginUpdate();
            AsyncProcessingService?.BeginUpdate();

            // The cascade lets nested collection view models suspend together; EndUpdate mirrors
            // it, so every BeginUpdate must be paired with one EndUpdate.
            if ((ParentViewModel != null) && (ParentViewModel.IsInstanceOf(typeof(ISupportCollectionViewModel))))
            {
                this.GetParentViewModel<ISupportCollectionViewModel>()?.BeginUpdate();
            }

            logger.Trace("ICollectionViewModel.BeginUpdate() - Collection: '{0}', SelectedItems: '{1}', AsyncProcessingService: '{2}'", Collection, SelectedItems, AsyncProcessingService);
        }

        void ISupportCollectionViewModel.EndUpdate(bool skipRefresh = false)
        {
            (Collection as IDataBindingList)?.EndUpdate();
            (SelectedItems as IDataBindingList)?.EndUpdate();
            AsyncProcessingService?.EndUpdate();

            // Passing skipRefresh true ends the update without refreshing Collection. The parent's
            // EndUpdate below always uses the default, so the parent refreshes.
            if (skipRefresh == false)
            {
                (Collection as IDataBindingList)?.Refresh();
            }

            if ((ParentViewModel != null) && (ParentViewModel.IsInstanceOf(typeof(ISupportCollectionViewModel))))
            {
                this.GetParentViewModel<ISupportCollectionViewModel>()?.EndUpdate();
            }

            logger.Trace("ICollectionViewModel.EndUpdate() - Collection: '{0}', SelectedItems: '{1}', AsyncProcessingService: '{2}'", Collection, SelectedItems, AsyncProcessingService);
        }

        /// <summary>
        /// Also true after Dispose, because Collection is then null.
        /// </summary>
        public virtual bool IsEmpty => ((Collection == null) || (Collection.Count() == 0));

        #endregion ISupportCollectionViewModel

        public override void Dispose()
        {
            base.Dispose();

            // Base disposal runs first; afterwards the null-conditional accesses on Collection and
            // SelectedItems elsewhere yield null instead of throwing.
            DataCollection = null;
            Collection = null;
            SelectedItems = null;

            logger.Trace("disposed '{0}'", this);
        }
    }
}
