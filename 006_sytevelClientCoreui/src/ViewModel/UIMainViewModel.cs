/*
 * Drives the main window. OnLoaded restores window settings, tracks the active document and opens
 * the default documents. Closing the window runs through Close(CancelEventArgs), which confirms
 * with the user unless the close is forced or a parent window is set. It then closes the documents
 * and either saves window settings or hides the window. Close(bool) sets the forceClose flag that
 * this handler reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Extensions;

namespace sytevel.Client.Core.ui.ViewModel
{
    [POCOViewModel]
    public abstract class UIMainViewModel : UIViewModel, IMainViewModel
	{
		#region Ctor
		/// <summary>
		/// AllowClose starts true; setting it to false makes a confirmed close hide the window
		/// instead of closing it. The status bar view model is created and parented before any view
		/// binds to it.
		/// </summary>
		public UIMainViewModel()
		{
			this.AllowClose = true;
			this.DefaultWidth = 1024;
			this.DefaultHeight = 768;
			this.StatusBarViewModel = UIRibbonStatusBarViewModel.Create();
			this.StatusBarViewModel.SetParentViewModel(this);
		}
		#endregion

		#region Properties
		public virtual double DefaultWidth { get; protected set; }

		public virtual double DefaultHeight { get; protected set; }
		#endregion

		#region IMainViewModel implementation
		public virtual string Title { get; protected set; }

		public virtual ImageSource Icon { get; protected set; }

		public virtual IntPtr ParentHwnd { get; set; }

		public virtual bool AllowClose { get; protected set; }

		public virtual ISupportZoomLevelViewModel StatusBarViewModel { get; protected set; }

		public virtual string RibbonBarContext { get; protected set; }
		#endregion

		#region overrides
		/// <summary>
		/// ActiveDocument is computed from the service, so its change has to be raised by hand.
		/// RibbonBarContext then copies the new document's context, or becomes empty when no
		/// document, or a non-IUIDocumentViewModel document, is active.
		/// </summary>
		private void DocumentManagerService_ActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
		{
			this.RaisePropertyChanged(x => x.ActiveDocument);

			if (this.ActiveDocument != null && this.ActiveDocument.Content != null && this.ActiveDocument.Content.IsInstanceOf(typeof(IUIDocumentViewModel)))
			{
				IUIDocumentViewModel documentViewModel = this.ActiveDocument.Content as IUIDocumentViewModel;
				this.RibbonBarContext = documentViewModel.RibbonBarContext;
			}
			else
			{
				this.RibbonBarContext = string.Empty;
			}
		}
		#endregion

		#region Window behavior methods
		private bool forceClose = false;

		/// <summary>
		/// A nonzero ParentHwnd skips the prompt and counts as Yes; the prompt itself defaults to
		/// No. After Yes, a failed CloseAllDocuments cancels the close. With AllowClose false, the
		/// close is cancelled and the window is hidden.
		/// </summary>
		public void Close(CancelEventArgs e)
		{
			if (!this.forceClose)
			{
				MessageBoxResult closeDecision;
				if(this.ParentHwnd != IntPtr.Zero)
				{
					closeDecision = MessageBoxResult.Yes;
				}
				else
				{
					closeDecision = this.MessageBoxService.Show("Soll die Anwendung beendet werden?", "Frage", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				}

				if (closeDecision == MessageBoxResult.No)
				{
					e.Cancel = true;
				}
				else
				{
					if (this.CloseAllDocuments() == false)
					{
						e.Cancel = true;
						return;
					}

					if (this.AllowClose)
					{
						this.OnClose();
					}
					else
					{
						e.Cancel = true;
						this.CurrentWindowService?.Hide();
					}
				}
			}
			else
			{
				if (this.CloseAllDocuments() == false)
				{
					e.Cancel = true;
					return;
				}

				this.OnClose();
			}
		}

		protected bool CloseAllDocuments()
		{
			bool documentsClosed = false;

			try
			{
				// This query is deferred. It runs once for ToList and again for Count below, so
				// Count sees only the closable documents that are still open.
				IEnumerable<object> documentIds = this.DocumentManagerService.Documents.Where(document => document.Content != null && document.Content is IUIDocumentViewModel && (document.Content as IUIDocumentViewModel).AllowClose).Select(document => document.Id);

				foreach (object documentId in documentIds.ToList())
				{
					IDocument document = this.DocumentManagerService.FindDocumentById(documentId);
					if (document != null)
					{
						document.Show();
						// Close(false) lets the document refuse. If the document is still listed
						// afterwards, the loop stops there.
						document.Close(false);

						if (this.DocumentManagerService.Documents.Where(doc => doc.Id == documentId).Count() > 0)
						{
							// Document was not closed
							break;
						}
					}
				}

				// For example, if two closable documents both close, Count gives 0, the remaining
				// active documents are closed and the method returns true. If one document
				// refuses, Count gives 1 and the method returns false.
				if (documentIds.Count() == 0)
				{
					while (this.DocumentManagerService.ActiveDocument != null)
					{
						if (this.DocumentManagerService.ActiveDocument.Content is IUIDocumentViewModel)
						{
							(this.DocumentManagerService.ActiveDocument.Content as IUIDocumentViewModel).Close();
						}
						else
						{
							this.DocumentManagerService.ActiveDocument.Close();
						}
					}

					documentsClosed = true;
				}
			}
			catch (Exception)
			{
				throw;
			}

			return documentsClosed;
		}

		/// <summary>
		/// Command(false) keeps this method out of POCO command generation. The flag is never
		/// reset, so every later Close(CancelEventArgs) call skips the prompt.
		/// </summary>
		[Command(false)]
		public void Close(bool force = false)
		{
			this.forceClose = force;

			if (this.CurrentWindowService != null)
			{
				this.CurrentWindowService.Close();
			}
		}
		#endregion

		#region Document behavior methods
		public IDocument ActiveDocument => this.DocumentManagerService?.ActiveDocument;

		[Command(false)]
		public virtual void OnDocumentClosed(IDocumentContent documentViewModel)
		{
		}

		public int GetNumberOfDocuments()
		{
			return this.DocumentManagerService.Documents.Count();
		}

		[Command(false)]
		protected virtual void OnShowDefaultDocuments()
		{
		}
		#endregion

		#region Event handling Methods
		/// <summary>
		/// The handler is attached before default documents open, so their activation already
		/// updates RibbonBarContext.
		/// </summary>
		protected override void OnLoaded()
		{
			base.OnLoaded();

			if (this.CurrentWindowService != null)
			{
				this.CurrentWindowService.RestoreWindowSettings(this);
			}

			if (this.DocumentManagerService != null)
			{
				this.DocumentManagerService.ActiveDocumentChanged += this.DocumentManagerService_ActiveDocumentChanged;
			}

			this.OnShowDefaultDocuments();
		}

		/// <summary>
		/// Runs only when the window really closes, so window settings are not saved when a close
		/// is cancelled or the window is hidden.
		/// </summary>
		protected virtual void OnClose()
		{
			if (this.CurrentWindowService != null)
			{
				this.CurrentWindowService.SaveWindowSettings(this);
			}
		}
		#endregion
	}
}
