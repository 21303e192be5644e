/*
 * Turns a single-type collection view model into a dockable DevExpress document. Its constructor
 * sets the layout and caption flags to defaults, it exposes Caption as the document Title, and it
 * implements the IDocumentContent close protocol. A close from the UI runs through OnClose, which
 * cancels the current background token, asks TryClose, and then either reports the closed document
 * to the IMainViewModel parent or cancels the close. Close(force) is the programmatic path that
 * hands the document to DocumentOwner. Subclasses veto closing by overriding TryClose.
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
    public abstract class UIDataCollectionDocumentViewModel<TData> : UIDataCollectionViewModel<TData>, IDocumentContent, IUIDocumentViewModel
        where TData : class
    {
        public UIDataCollectionDocumentViewModel()
        {
            // Derived constructors run after this, so they can override any of these defaults.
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
            // Floating and the pin button are the only features off by default.
            AllowFloat = false;
            AllowHide = true;
            AllowMaximize = true;
            AllowMinimize = true;
            AllowMove = true;
            AllowRename = true;
            AllowRestore = true;
            AllowSelection = true;
            AllowSizing = true;
            // The default caption is the runtime type name; for example, a subclass
            // CustomerListViewModel shows "CustomerListViewModel" until it sets its own caption.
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
            // Title only forwards Caption and has no notification of its own, so a change to
            // Caption raises one for Title here.
            Expression<Func<UIDataCollectionDocumentViewModel<TData>, object>> expression = x => x.Title;
            this.RaisePropertyChanged(expression);
        }

        #endregion Eigenschaften

        #region LayoutSettings

        public virtual string LayoutSettingsId { get; protected set; }

        #endregion LayoutSettings

        #region Close

        /// <summary>
        /// Returning false from an override makes OnClose cancel the event and makes Close return
        /// false.
        /// </summary>
        protected virtual bool TryClose()
        {
            return true;
        }

        public virtual void OnClose(CancelEventArgs e)
        {
            // Cancellation is requested before the close decision, even if the close is then
            // refused.
            if (CancellationTokenSource != null)
            {
                CancellationTokenSource.Cancel();
            }

            // When AllowClose is false the method returns without touching e.Cancel.
            if (AllowClose)
            {
                if (TryClose())
                {
                    var mainViewModel = this.GetParentViewModel<IMainViewModel>();
                    // The main view model is notified only when the close actually goes ahead.
                    mainViewModel.OnDocumentClosed(this);

                    return;
                }
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Nothing is released when the document is destroyed unless a subclass overrides this.
        /// </summary>
        public virtual void OnDestroy()
        {
        }

        #endregion Close

        #region Caption

        public object Title
        {
            get
            {
                return Caption;
            }
        }

        #endregion Caption

        #region IDocument

        public IDocumentOwner DocumentOwner { get; set; }

        public bool Close(bool force = true)
        {
            bool result = false;

            // A forced close sets AllowClose to true for good, but TryClose can still veto. With
            // AllowClose false and force false, the method returns false without asking TryClose.
            if ((!AllowClose) && force)
            {
                AllowClose = true;
            }

            if (AllowClose && TryClose())
            {
                // DocumentOwner is dereferenced here, so it has to be assigned before Close is
                // called.
                DocumentOwner.Close(this, force);
                result = true;
            }

            return result;
        }

        #endregion IDocument
    }
}
