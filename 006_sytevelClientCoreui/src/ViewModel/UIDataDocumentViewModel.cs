/*
 * Holds typed Data taken from the view model's parameter and acts as a DevExpress IDocumentContent
 * inside a document host. Default fills in the docking and caption flags at construction. Close
 * hands the request to DocumentOwner, and OnClose cancels pending work and reports the close to
 * the parent IMainViewModel. OnDestroy then disposes the view model. Title is computed from
 * Caption and is refreshed whenever Caption changes.
 */
using System.ComponentModel;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.ViewModel.Interfaces;

namespace sytevel.Client.Core.ui.ViewModel
{
	[POCOViewModel]
	public abstract class UIDataDocumentViewModel<TData> : UIDataViewModel<TData>, IDocumentContent, IUIDocumentViewModel where TData : class
	{
		public UIDataDocumentViewModel()
		{
			this.Default();
		}

		/// <summary>
		/// Runs from the constructor, so every flag has a value before any view binds to it.
		/// Floating and the pin button start off and every other flag starts on. Caption defaults
		/// to the name of the runtime type.
		/// </summary>
		private void Default()
		{
			this.AllowActivate = true;
			this.AllowClose = true;
			this.AllowContextMenu = true;
			this.AllowDock = true;
			this.AllowDrag = true;
			this.AllowDrop = true;
			this.AllowFloat = false;
			this.AllowHide = true;
			this.AllowMaximize = true;
			this.AllowMinimize = true;
			this.AllowMove = true;
			this.AllowRename = true;
			this.AllowRestore = true;
			this.AllowSelection = true;
			this.AllowSizing = true;
			this.Caption = this.GetType().Name;
			this.CaptionImage = null;
			this.ShowBorder = true;
			this.ShowCaption = true;
			this.ShowCaptionImage = true;
			this.ShowCloseButton = true;
			this.ShowPinButton = false;
			this.ShowControlBox = true;
		}

		public virtual string RibbonBarContext { get; protected set; }
		
		// Document actions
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

		// Document appearance
		public virtual bool ShowBorder { get; protected set; }

		public virtual bool ShowCaption { get; protected set; }

		public virtual bool ShowCaptionImage { get; protected set; }

		public virtual bool ShowCloseButton { get; protected set; }

		public virtual bool ShowControlBox { get; protected set; }

		public virtual bool ShowPinButton { get; protected set; }

		// Document caption settings
		public virtual ImageSource CaptionImage { get; protected set; }

		public virtual string Caption { get; protected set; }

		/// <summary>
		/// The POCO-generated Caption setter calls this by naming convention. Title is computed
		/// from Caption, so without this raise, bound views would keep showing the old title.
		/// </summary>
		protected virtual void OnCaptionChanged()
		{
			this.RaisePropertyChanged(x => x.Title);
		}

		#region persistence
		public virtual string LayoutSettingsId { get; protected set; }

		// methods
		public virtual bool Close(bool force = true)
		{
			bool closed = false;
			if (!this.AllowClose & force)
			{
				this.AllowClose = true;
			}

			if (this.AllowClose && this.DocumentOwner != null)
			{
				this.DocumentOwner.Close(this, force);
				closed = true;
			}

			return closed;
		}

		/// <summary>
		/// The base class's token is cancelled first so that running work stops. The main view
		/// model is told only when closing is allowed, and e.Cancel is never set here.
		/// </summary>
		public virtual void OnClose(CancelEventArgs e)
		{
			if (this.CancellationTokenSource != null)
			{
				this.CancellationTokenSource.Cancel();
			}

			if (this.AllowClose)
			{
				this.GetParentViewModel<IMainViewModel>().OnDocumentClosed(this);
			}
		}

		public virtual void OnDestroy()
		{
			this.Dispose();
		}

		public object Title => this.Caption;

		public IDocumentOwner DocumentOwner { get; set; }

		#endregion
	}
}
