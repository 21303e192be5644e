/*
 * View model for a dialog that lists the smart card readers reported by a PCSCApi and lets the
 * user pick one. When a PCSCApi arrives as Parameter, OnParameterChanged fills
 * AvailableSmartCardReaderViewModels and preselects the reader the api currently uses. The
 * selection lives in the collection's default CollectionView as its current item. OK puts the
 * chosen reader name into an ExtendedMessageBoxResult, Cancel stores a Cancel result with no
 * values, and each then defers to the base dialog logic.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.CardTerminal.Model;
using sytevel.Client.Core.ui.Extensions;

namespace sytevel.Client.Core.ui.MessageBox.ViewModel
{
	[POCOViewModel]
	public class SelectAvailableSmartCardReaderMessageBoxViewModel : UIMessageBoxViewModel, IExtendedMessageBoxViewModel
	{
		#region Public Methods

		public static SelectAvailableSmartCardReaderMessageBoxViewModel Create()
		{
			return ViewModelSource.Create(() => new SelectAvailableSmartCardReaderMessageBoxViewModel());
		}


		public SelectAvailableSmartCardReaderMessageBoxViewModel()
		{
			AvailableSmartCardReaderViewModels = new ObservableCollection<SmartCardReaderViewModel>();

			if (this.IsInDesignMode())
			{
				string s = string.Empty;
				s = "Bitte wählen Sie den Kartenleser aus der für die Software für Therapeuten verwendet werden soll.";
				Message = s;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// The OK command is enabled only through CanOK, so SelectedViewModel is non-null here. The
		/// result list holds exactly one entry, the reader name.
		/// </summary>
		public override void OK()
		{
			var result = new List<object>();

			result.Add(SelectedViewModel.Name);

			ExtendedMessageBoxResult = new ExtendedMessageBoxResult(MessageBoxResult.OK, result);
			base.OK();
		}

		/// <summary>
		/// DevExpress POCO pairs this with the OK command as its can-execute check.
		/// </summary>
		public bool CanOK()
		{
			if (SelectedViewModel != null)
				return true;
			else
				return false;
		}

		public override void Cancel()
		{
			ExtendedMessageBoxResult = new ExtendedMessageBoxResult(MessageBoxResult.Cancel, null);
			base.Cancel();
		}
		#endregion

		#region Public Properties
		public virtual ExtendedMessageBoxResult ExtendedMessageBoxResult { get; protected set; }
		public virtual ObservableCollection<SmartCardReaderViewModel> AvailableSmartCardReaderViewModels { get; protected set; }
		/// <summary>
		/// Backed by the current item of the collection view rather than a field, so the view's
		/// selection and this property stay in step. While the view field is still null, reads
		/// return null and writes are dropped.
		/// </summary>
		public SmartCardReaderViewModel SelectedViewModel {
			get
			{
				if (collectionView != null)
					return collectionView.CurrentItem as SmartCardReaderViewModel;
				else
					return null;
			}

			protected set
			{
				if (collectionView != null)
					collectionView.MoveCurrentTo(value);
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Created lazily on first read from the default view of the reader collection.
		/// </summary>
		public CollectionView CollectionView
		{
			get
			{
				if (collectionView == null)
					collectionView = CollectionViewSource.GetDefaultView(AvailableSmartCardReaderViewModels) as CollectionView;

				return collectionView;
			}
		}
		#endregion

		#region Protected Methods

		protected override void OnParameterChanged()
		{
			if (Parameter.IsInstanceOf(typeof(PCSCApi)))
			{
				var api = Parameter as PCSCApi;
				var readerList = api.GetInstalledReaders();

				foreach (string reader in readerList)
				{
					SmartCardReaderViewModel vm = SmartCardReaderViewModel.Create();

					vm.Name = reader;
					AvailableSmartCardReaderViewModels.Add(vm);
				}

				var currentReader = api.GetSmartCardReader();

				if (currentReader != null)
				{
					// Matches by name; if no listed reader has that name, FirstOrDefault yields
					// null and that becomes the selection.
					var viewModel = AvailableSmartCardReaderViewModels.Where(vm => vm.Name == currentReader.Name).FirstOrDefault();

					SelectedViewModel = viewModel;
					CollectionView.Refresh();
				}
			}
		}

		#endregion

		#region Private Variables
		private CollectionView collectionView;
		#endregion
	}
}
