/*
 * View model for an error dialog that turns an Exception into a caption, a message and collapsible
 * detail text. Assigning Exception triggers OnExceptionChanged, which fills the display
 * properties. Assigning ObjectID, Subsystem or ErrorCode in turn flips the matching visibility
 * flag through the DevExpress POCO change callbacks. ShowDetails toggles the details area, and
 * CopyDetails puts the detail text on the clipboard.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Common.Core.Exceptions;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Extensions;

namespace sytevel.Client.Core.ui.MessageBox.ViewModel
{
	[POCOViewModel]
	public class UIErrorMessageBoxViewModel : UIMessageBoxViewModel
	{
		#region Public Methods

		public static UIErrorMessageBoxViewModel Create()
		{
			return ViewModelSource.Create(() => new UIErrorMessageBoxViewModel());
		}

		/// <summary>
		/// Defaults to a single OK button with the Hand image. OnMessageBoxButtonChanged is called
		/// directly so that button-dependent state is set up for OK from the start.
		/// </summary>
		public UIErrorMessageBoxViewModel()
		{
			Icon = ImageSourceExtensions.GetImage("icon");

			MessageBoxButton = MessageBoxButton.OK;
			OnMessageBoxButtonChanged();

			MessageBoxImage = MessageBoxImage.Hand;
			MessageBoxResult = MessageBoxResult.No;

			MessageBoxDefaultResult = MessageBoxResult.OK;

			DetailsButtonText = "Details >>";

			if (this.IsInDesignMode())
			{
				DetailsText = "Inhalt der Fehlermeldung.";
				ObjectID = "000000000000";
				Subsystem = "COM Server";
				IsDetailsVisible = true;
				IsObjectIDVisible = true;
				IsSubsystemVisible = true;
			}
		}

		public virtual void CopyDetails()
		{
			Clipboard.SetText(DetailsText);
		}

		/// <summary>
		/// Toggles the details area and keeps the button caption in step: while the area is hidden
		/// the caption reads "Details &gt;&gt;", and while it is visible it reads the collapse
		/// caption.
		/// </summary>
		public virtual void ShowDetails()
		{
			if (IsDetailsVisible)
			{
				IsDetailsVisible = false;
				DetailsButtonText = "Details >>";
			}
			else
			{
				IsDetailsVisible = true;
				DetailsButtonText = "<< Keine Details";
			}
		}
		#endregion

		#region Public Properties
		public virtual Exception Exception { get; set; }
		public virtual string DetailsButtonText { get; protected set; }
		public virtual string DetailsText { get; protected set; }
		public virtual string ObjectID { get; protected set; }
		public virtual string Subsystem { get; protected set; }
		public virtual string ErrorCode { get; protected set; }
		public virtual bool IsDetailsVisible { get; protected set; }
		public virtual bool IsObjectIDVisible { get; protected set; }
		public virtual bool IsSubsystemVisible { get; protected set; }
		public virtual bool IsErrorCodeVisible { get; protected set; }
		#endregion

		#region Protected Methods

		/// <summary>
		/// Runs after ObjectID changes; a null or empty value hides the field, and anything else
		/// shows it.
		/// </summary>
		protected void OnObjectIDChanged()
		{
			if (string.IsNullOrEmpty(ObjectID) == false)
				IsObjectIDVisible = true;
			else
				IsObjectIDVisible = false;
		}

		protected void OnSubsystemChanged()
		{
			if (string.IsNullOrEmpty(Subsystem) == false)
				IsSubsystemVisible = true;
			else
				IsSubsystemVisible = false;
		}

		/// <summary>
		/// Follows the same rule for ErrorCode. A formatted value such as "Meldung # 42" is never
		/// empty, so it shows.
		/// </summary>
		protected void OnErrorCodeChanged()
		{
			if (string.IsNullOrEmpty(ErrorCode) == false)
				IsErrorCodeVisible = true;
			else
				IsErrorCodeVisible = false;
		}

		/// <summary>
		/// The exact TZalraviaException type, not a subclass, is shown as a notice with its own
		/// fields; Exception must not be null.
		/// </summary>
		protected void OnExceptionChanged()
		{
			if (Exception.GetType() == typeof(TZalraviaException))
			{
				var zalraviaException = Exception as TZalraviaException;

				MessageBoxImage = MessageBoxImage.Asterisk;
				MessageBoxButton = MessageBoxButton.OK;
				MessageBoxDefaultResult = MessageBoxResult.OK;

				Caption = "Hinweis";
				DetailsText = zalraviaException.Details;
				Message = zalraviaException.Message;
				Subsystem = zalraviaException.SubSystem;
				ErrorCode = string.Format("Meldung # {0}", zalraviaException.ErrorCode);
				ObjectID = zalraviaException.ObjectID;
			}
			else
			{
				// Other exceptions keep the current caption, ObjectID, Subsystem and ErrorCode,
				// and replace only the details and the message.
				DetailsText = Exception.ToDetailedString();

				var message = Exception.Message;

				// The inner message is appended after a blank line only when it is at most 300
				// characters. For example, an outer "Save failed" with a 120-character inner
				// message shows both, while a 301-character inner message is left out of the
				// message.
				if (Exception.InnerException != null && Exception.InnerException.Message.Length <= 300)
					message += Environment.NewLine + Environment.NewLine + Exception.InnerException.Message;

				Message = message;
			}
		}
		#endregion
	}
}
