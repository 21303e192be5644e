namespace sytevel.Client.Core.ui.Messages
{
	/// <summary>
	/// Asks the editable text blocks bound to Sender to switch to editing.
	/// </summary>
	public class EnterEditModeMessage
	{
		public EnterEditModeMessage(object sender)
		{
			Sender = sender;
		}

		public object Sender { get; private set; }
	}
}
