/*
 * Ribbon bar for a PDF viewer whose commands hold no logic of their own. Each action method passes
 * its own name to ExecuteCommandByName. Each Can method passes its own name, Can prefix included,
 * to CanExecuteCommandByName. The string always equals the method name, so renaming a method means
 * changing its string with it.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

namespace sytevel.Client.Core.ui.ViewModel
{
    [POCOViewModel]
	public class UIPdfViewerRibbonBarViewModel : UIRibbonBarViewModel
	{
		/// <summary>
		/// The instance is built through ViewModelSource so that the POCO subclass is generated.
		/// That generated type supplies a command for each public void method here.
		/// </summary>
		public static UIPdfViewerRibbonBarViewModel Create()
		{
			return ViewModelSource.Create<UIPdfViewerRibbonBarViewModel>();
		}

		/// <summary>
		/// By POCO naming convention, Print becomes PrintCommand with CanPrint as its can-execute
		/// check. The same pairing holds for every method below.
		/// </summary>
		public void Print()
		{
			this.ExecuteCommandByName("Print");
		}

		public bool CanPrint()
		{
			return this.CanExecuteCommandByName("CanPrint");
		}

		public void Search()
		{
			this.ExecuteCommandByName("Search");
		}

		public bool CanSearch()
		{
			return this.CanExecuteCommandByName("CanSearch");
		}

		public void New()
		{
			this.ExecuteCommandByName("New");
		}

		public bool CanNew()
		{
			return this.CanExecuteCommandByName("CanNew");
		}

		public void Save()
		{
			this.ExecuteCommandByName("Save");
		}

		public bool CanSave()
		{
			return this.CanExecuteCommandByName("CanSave");
		}

		public void Delete()
		{
			this.ExecuteCommandByName("Delete");
		}

		public bool CanDelete()
		{
			return this.CanExecuteCommandByName("CanDelete");
		}

		public void Cut()
		{
			this.ExecuteCommandByName("Cut");
		}

		public bool CanCut()
		{
			return this.CanExecuteCommandByName("CanCut");
		}

		public void Copy()
		{
			this.ExecuteCommandByName("Copy");
		}

		public bool CanCopy()
		{
			return this.CanExecuteCommandByName("CanCopy");
		}

		public void Paste()
		{
			this.ExecuteCommandByName("Paste");
		}

		public bool CanPaste()
		{
			return this.CanExecuteCommandByName("CanPaste");
		}

		public void Undo()
		{
			this.ExecuteCommandByName("Undo");
		}

		public bool CanUndo()
		{
			return this.CanExecuteCommandByName("CanUndo");
		}

		public void Redo()
		{
			this.ExecuteCommandByName("Redo");
		}

		public bool CanRedo()
		{
			return this.CanExecuteCommandByName("CanRedo");
		}

		/// <summary>
		/// The page commands are enabled only while CanExecuteCommandByName returns true for their
		/// Can names, through the generated commands' can-execute checks.
		/// </summary>
		public void FirstPage()
		{
			this.ExecuteCommandByName("FirstPage");
		}

		public bool CanFirstPage()
		{
			return this.CanExecuteCommandByName("CanFirstPage");
		}

		public void PreviousPage()
		{
			this.ExecuteCommandByName("PreviousPage");
		}

		public bool CanPreviousPage()
		{
			return this.CanExecuteCommandByName("CanPreviousPage");
		}

		public void NextPage()
		{
			this.ExecuteCommandByName("NextPage");
		}

		public bool CanNextPage()
		{
			return this.CanExecuteCommandByName("CanNextPage");
		}

		public void LastPage()
		{
			this.ExecuteCommandByName("LastPage");
		}

		public bool CanLastPage()
		{
			return this.CanExecuteCommandByName("CanLastPage");
		}

		/// <summary>
		/// The zoom and fit commands follow the same forwarding as the others; a false answer for
		/// their Can name disables the ribbon button.
		/// </summary>
		public void ZoomIn()
		{
			this.ExecuteCommandByName("ZoomIn");
		}

		public bool CanZoomIn()
		{
			return this.CanExecuteCommandByName("CanZoomIn");
		}

		public void ZoomOut()
		{
			this.ExecuteCommandByName("ZoomOut");
		}

		public bool CanZoomOut()
		{
			return this.CanExecuteCommandByName("CanZoomOut");
		}

		public void FitToVisible()
		{
			this.ExecuteCommandByName("FitToVisible");
		}

		public bool CanFitToVisible()
		{
			return this.CanExecuteCommandByName("CanFitToVisible");
		}

		public void PageLevel()
		{
			this.ExecuteCommandByName("PageLevel");
		}

		public bool CanPageLevel()
		{
			return this.CanExecuteCommandByName("CanPageLevel");
		}

		public void ActualSize()
		{
			this.ExecuteCommandByName("ActualSize");
		}

		public bool CanActualSize()
		{
			return this.CanExecuteCommandByName("CanActualSize");
		}
	}
}
