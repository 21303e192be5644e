/*
 * Abstract document view model for a single collection entity type, which the DevExpress document
 * manager hosts through IDocumentContent. Its constructor sets the docking flags and caption
 * defaults, and OnLoaded brings back a stored layout. OnClose and Close both pass through
 * TryClose, which may prompt to save, before writing the layout and reporting the closed document
 * to the parent IMainViewModel. A null or empty LayoutSettingsId turns layout handling off.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.Settings;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Attributes;
using sytevel.Common.Core.Xpo;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace sytevel.Client.Core.ui.ViewModel
{
    [PartialClass]
    public abstract class EntityCollectionDocumentViewModel<TCollectionEntity> : EntityCollectionViewModel<TCollectionEntity>, IDocumentContent, IUIDocumentViewModel
        where TCollectionEntity : class, IEntity
    {
        #region Constructor / distructosr
        /// <summary>
        /// Defaults are applied before any derived constructor body runs, so subclasses can change
        /// them afterwards.
        /// </summary>
        public EntityCollectionDocumentViewModel() : base()
        {
            Default();
        }
        #endregion

        #region Default Stuff

        private void Default()
        {
            AllowActivate = true;
            AllowClose = true;
            AllowContextMenu = true;
            AllowDock = true;
            AllowDrag = true;
            AllowDrop = true;
            // Of the flags, only AllowFloat and ShowPinButton start out false.
            AllowFloat = false;
            AllowHide = true;
            AllowMaximize = true;
            AllowMinimize = true;
            AllowMove = true;
            AllowRename = true;
            AllowRestore = true;
            AllowSelection = true;
            AllowSizing = true;

            // Without an explicit caption, the tab shows the runtime type name, for example "Bar"
            // for a subclass Bar.
            Caption = this.GetType().Name;
            CaptionImage = null;

            ShowBorder = true;
            ShowCaption = true;
            ShowCaptionImage = true;
            ShowCloseButton = true;
            ShowPinButton = false;
            ShowControlBox = true;            
        }



        #endregion

        #region IUIDocumentViewModel Members

        public virtual string RibbonBarContext { get; protected set; }

        #region IDocumentContent Members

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

        /// <summary>
        /// Title just mirrors Caption, so a Caption change is re-raised under Title to update
        /// header bindings.
        /// </summary>
        protected virtual void OnCaptionChanged()
        {
            this.RaisePropertyChanged(x => x.Title);
        }

        /// <summary>
        /// Key for the saved layout in ClientWindowSettings.Default; null or empty means no layout
        /// is restored or saved.
        /// </summary>
        public virtual string LayoutSettingsId { get; protected set; }

        /// <summary>
        /// After base loading, the layout is restored for the IDocument that hosts this view model,
        /// but only when a default settings object is available.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (!String.IsNullOrEmpty(LayoutSettingsId))
            {
                IDocument doc = DocumentManagerService.FindDocumentByViewModel(this);
                if (ClientWindowSettings.Default != null)
                    ClientWindowSettings.Default.RestoreLayoutSettings(doc, LayoutSettingsId);
            }

        }

        /// <summary>
        /// Returns true when CanSave reports nothing pending, or when the user answers Yes (after
        /// Save runs) or No. It returns false for Cancel or any other result, which keeps the
        /// document open.
        /// </summary>
        protected virtual bool TryClose()
        {
            if (!CanSave())
                return true;
            MessageBoxResult result = MessageBoxService.Show("Sollen die Änderungen gespeichert werden?", "Frage", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                this.Save();
                return true;
            }
            else if (result == MessageBoxResult.No)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Host-side close handler. If AllowClose is false, nothing beyond the cancellation below
        /// happens and the close is not vetoed here.
        /// </summary>
        public virtual void OnClose(CancelEventArgs e)
        {
            // Cancellation fires before the save prompt, so it happens even when the user later
            // keeps the document open.
            if (CancellationTokenSource != null) CancellationTokenSource.Cancel();
            if (AllowClose)
            {
                if (TryClose())
                {
                    if (!String.IsNullOrEmpty(LayoutSettingsId))
                    {
                        IDocument doc = DocumentManagerService.FindDocumentByViewModel(this);
                        if (ClientWindowSettings.Default != null)
                            ClientWindowSettings.Default.SaveLayoutSettings(doc, LayoutSettingsId);
                    }
                    this.GetParentViewModel<IMainViewModel>().OnDocumentClosed(this);
                }
                else
                {
                    // Example: the user cancels the save prompt, TryClose gives false, and
                    // e.Cancel stops the host from closing the tab.
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Disposes the view model once the host destroys the document.
        /// </summary>
        public virtual void OnDestroy()
        {
            Dispose();
        }



        public object Title => Caption;

        public IDocumentOwner DocumentOwner { get; set; }

        /// <summary>
        /// Programmatic close returning whether the document closed. force true unlocks a document
        /// whose AllowClose is false, and saves the layout and notifies the parent before
        /// DocumentOwner.Close. With force false, only the prompt and the owner close run.
        /// </summary>
        public bool Close(bool force = true)
        {
            bool result = false;
            // AllowClose is left true even if TryClose later refuses the close.
            if (!AllowClose && force)
                AllowClose = true;
            if (AllowClose && TryClose())
            {
                if (force)
                {
                    if (!String.IsNullOrEmpty(LayoutSettingsId))
                    {
                        IDocument doc = DocumentManagerService.FindDocumentByViewModel(this);
                        if (ClientWindowSettings.Default != null)
                            ClientWindowSettings.Default.SaveLayoutSettings(doc, LayoutSettingsId);
                    }
                    this.GetParentViewModel<IMainViewModel>().OnDocumentClosed(this);
                }
                // The host must have set DocumentOwner before this call; force is forwarded as
                // given.
                DocumentOwner.Close(this, force);
                result = true;
            }
            return result;
        }


        #endregion



        #endregion

    }
}
