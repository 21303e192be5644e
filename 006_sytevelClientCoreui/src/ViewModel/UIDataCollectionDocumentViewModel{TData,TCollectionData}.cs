/*
 * Adds dockable-document behaviour to the two-type collection view model, which has both a Data
 * object and a list of TCollectionData. The constructor applies the default layout flags and uses
 * the type name as the caption. Title mirrors Caption, and a change notification for Title is
 * raised whenever Caption changes. Closing from the UI cancels the running background token,
 * consults TryClose, and either informs the IMainViewModel parent or cancels the event.
 * Close(force) asks DocumentOwner to close the document. When the document is destroyed, OnDestroy
 * disposes the view model.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Media;

namespace sytevel.Client.Core.ui.ViewModel
{
    public abstract class UIDataCollectionDocumentViewModel<TData, TCollectionData> : UIDataCollectionViewModel<TData, TCollectionData>, IDocumentContent, IUIDocumentViewModel
        where TData : class
        where TCollectionData : class
    {
        public UIDataCollectionDocumentViewModel()
        {
            // Runs before any derived constructor body, so subclasses can replace these values.
            Default();
        }

        private void Default()
        {
            AllowActivate = true;
            AllowClose = true;
            AllowContextMenu = true;
            AllowDock = true;
            AllowDrag = true;
            AllowDrop = true;
            // Only floating and the pin button start disabled; all other layout features start
            // enabled.
            AllowFloat = false;
            AllowHide = true;
            AllowMaximize = true;
            AllowMinimize = true;
            AllowMove = true;
            AllowRename = true;
            AllowRestore = true;
            AllowSelection = true;
            AllowSizing = true;
            // Until a subclass assigns one, the caption is the runtime class name.
            Caption = GetType().Name;
            CaptionImage = null;
            ShowBorder = true;
            ShowCaption = true;
            ShowCaptionImage = true;
            ShowCloseButton = true;
            ShowPinButton = false;
            ShowControlBox = true;
        }

        #region Eigenschaften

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

        protected virtual void OnCaptionChanged()
        {
            // Title has no notification of its own, so a Caption change must also raise
            // PropertyChanged for Title.
            Expression<Func<UIDataCollectionDocumentViewModel<TData, TCollectionData>, object>> expression = x => x.Title;
            this.RaisePropertyChanged(expression);
        }

        #endregion Eigenschaften

        #region LayoutSettings

        public virtual string LayoutSettingsId { get; protected set; }

        #endregion LayoutSettings

        #region Close

        /// <summary>
        /// This default never vetoes; an override returning false keeps the document open.
        /// </summary>
        protected virtual bool TryClose()
        {
            return true;
        }

        public virtual void OnClose(CancelEventArgs e)
        {
            // The current token is cancelled even when the close is afterwards refused.
            if (CancellationTokenSource != null)
            {
                CancellationTokenSource.Cancel();
            }

            // With AllowClose false nothing further happens and e.Cancel keeps its incoming value.
            if (AllowClose)
            {
                if (TryClose())
                {
                    var mainViewModel = this.GetParentViewModel<IMainViewModel>();
                    // Only a close that goes ahead is reported to the main view model.
                    mainViewModel.OnDocumentClosed(this);

                    return;
                }

                // A refused TryClose cancels the close event, so the document stays open.
                e.Cancel = true;
                return;
            }
        }

        public virtual void OnDestroy()
        {
            // Destroying the document disposes this view model, which releases its collections and
            // child view models.
            Dispose();
        }

        #endregion Close

        #region Caption

        public object Title
        {
            get
            {
                // Returns Caption, so Title is null whenever Caption is null.
                return Caption;
            }
        }

        #endregion Caption

        #region IDocument

        public IDocumentOwner DocumentOwner { get; set; }

        public bool Close(bool force = true)
        {
            bool result = false;

            // force = true lifts a disabled AllowClose permanently. For example, AllowClose false
            // with force false returns false without calling TryClose.
            if ((!AllowClose) && force)
            {
                AllowClose = true;
            }

            if (AllowClose && TryClose())
            {
                // Throws if DocumentOwner has not been assigned by the document service.
                DocumentOwner.Close(this, force);
                result = true;
            }

            return result;
        }

        #endregion IDocument
    }
}
