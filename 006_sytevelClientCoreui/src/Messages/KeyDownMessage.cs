/*
 * Wraps a key-down event so receivers can test whether it came from a view tied to a given view
 * model, and can mark it handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using sytevel.Client.Core.ui.ViewModel;

namespace sytevel.Client.Core.ui.Messages
{
	public class KeyDownMessage
	{
		public KeyDownMessage(KeyEventArgs e)
		{
			EventArgs = e;
		}

		#region Public Properties
		public KeyEventArgs EventArgs { get; private set; }
		public bool IsHandled { get; set; }
		#endregion
		#region Public Methods

		/// <summary>
		/// Returns true only if the original source is a FrameworkElement with keyboard focus
		/// inside it. By default it compares that element's DataContext to viewmodel by reference.
		/// Otherwise it uses reflection to search the element's public properties, other than
		/// DataContext, for one holding that exact instance. If none does, it runs the same search
		/// over the DataContext's properties, unless that DataContext is a subclass of TViewModel.
		/// </summary>
		public bool IsSenderViewModel<TViewModel>(TViewModel viewmodel, bool useDataContext = true)
			where TViewModel : UIViewModel
		{
			bool isViewModel = false;
			try
			{
				if (EventArgs.OriginalSource is FrameworkElement)
				{
					var sourceElement = EventArgs.OriginalSource as FrameworkElement;

					if (sourceElement.IsKeyboardFocusWithin)
					{
						if (useDataContext)
						{
							if (sourceElement.DataContext == (object)viewmodel)
							{
								// found
								isViewModel = true;
							}
						}
						else
						{
							IEnumerable<PropertyInfo> properties = sourceElement.GetType().GetProperties()
								.Where(property => property.Name != "DataContext" && property.GetValue(sourceElement) != null
														  && property.GetValue(sourceElement) == viewmodel);

							if (properties.Count() == 0 && sourceElement.DataContext != null && sourceElement.DataContext.GetType().IsSubclassOf(typeof(TViewModel)) == false)
							{
								properties = sourceElement.DataContext.GetType().GetProperties()
									.Where(property => property.Name != "DataContext" && property.GetValue(sourceElement.DataContext) != null
														  && property.GetValue(sourceElement.DataContext) == viewmodel);
							}

							if (properties.Count() > 0)
							{
								// found
								isViewModel = true;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

			return isViewModel;
		}
		#endregion
	}
}
