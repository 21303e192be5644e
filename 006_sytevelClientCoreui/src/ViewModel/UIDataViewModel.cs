/*
 * Fills Data from the navigation Parameter. Whenever Parameter changes to a TData instance, it is
 * cast and stored. A null or other-typed parameter leaves the previous Data in place.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core;
using sytevel.Common.Core.Validation;

namespace sytevel.Client.Core.ui.ViewModel
{
	[POCOViewModel]
	public abstract class UIDataViewModel<TData> : UIViewModel, ISupportDataViewModel<TData> where TData : class
	{
		public virtual TData Data { get; protected set; }

		protected override void OnParameterChanged()
		{
			base.OnParameterChanged();

			if (this.Parameter != null && Parameter is TData)
			{
				this.Data = this.Parameter as TData;
			}
		}
	}
}
