/*
 * Carries a dialog's standard MessageBoxResult together with a list of extra values. The dialog
 * view models build one when OK or Cancel is pressed, and the properties only read it back.
 */
using System.Collections.Generic;
using System.Windows;

namespace sytevel.Client.Core.ui.MessageBox
{
	public class ExtendedMessageBoxResult
	{
		public ExtendedMessageBoxResult(MessageBoxResult messageBoxResult, List<object> extendedResults)
		{
			this.messageBoxResult = messageBoxResult;
			this.extendedResults = extendedResults;
		}

		#region public properties
		public List<object> ExtendedResults => extendedResults;
		public MessageBoxResult MessageBoxResult => messageBoxResult;
		#endregion

		#region private fields
		private List<object> extendedResults;
		private MessageBoxResult messageBoxResult;
		#endregion
	}
}
