namespace sytevel.Client.Core.ui.MessageBox
{
	/// <summary>
	/// A dialog view model that answers with more than the button pressed; the result is set when
	/// the dialog closes through one of its buttons.
	/// </summary>
	public interface IExtendedMessageBoxViewModel
	{
		ExtendedMessageBoxResult ExtendedMessageBoxResult { get; }
	}
}
