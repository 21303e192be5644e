/*
 * View model for a login dialog that collects a user name and a password, both made required
 * through BuildMetadata, and that can be locked for a countdown. An integer Parameter starts the
 * lock: the value is tripled into seconds, shown in the password field's placeholder, and counted
 * down by a one-second DispatcherTimer until the field unlocks. OK returns the user name and the
 * password as a SecureString in an ExtendedMessageBoxResult; Cancel returns no values.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Common.Core.Exceptions;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Extensions;

namespace sytevel.Client.Core.ui.MessageBox.ViewModel
{
	[POCOViewModel]
	public class UILoginMessageBoxViewModel : UIMessageBoxViewModel, IExtendedMessageBoxViewModel
	{
		#region Public Methods

		public static UILoginMessageBoxViewModel Create()
		{
			return ViewModelSource.Create(() => new UILoginMessageBoxViewModel());
		}

		public static void BuildMetadata(XPMetadataBuilder<UILoginMessageBoxViewModel> builder)
		{
			builder.Property(x => x.UserName)
				.Required((p, x) => "Bitte geben Sie einen Benutzernamen ein.");
			builder.Property(x => x.Password)
				.Required((p, x) => "Bitte geben Sie ein Kennwort ein.");
		}

		public UILoginMessageBoxViewModel()
		{
			if (dispatcherTimer == null)
			{
				dispatcherTimer = new DispatcherTimer();

				dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
				dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
			}

			if (this.IsInDesignMode())
			{
				string s = string.Empty;
				s = "Für die Anmeldung am Nordwind Cloud-Service benötigen Sie ein neues Zertifikat. Um dieses Zertifikat zu beantragen, müssen Sie sich mit Ihrem Hauptbenutzer anmelden." + Environment.NewLine + Environment.NewLine;
				s += "Bitte geben Sie den Benutzernamen und das Kennwort für den Hauptbenutzer (Manager) ein.";

				Message = s;
			}

			Password_NullText = "Kennwort";
		}

		/// <summary>
		/// Runs once per second. For example, a start of 6 shows "gesperrt: 5 Sekunden" on the
		/// first tick, and on the sixth tick the timer stops and the normal placeholder returns.
		/// </summary>
		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			secondsToWait--;

			if (secondsToWait <= 0)
			{
				dispatcherTimer.Stop();
				IsLocked = false;
				Password_NullText = "Kennwort";
			}
			else
			{
				Password_NullText = string.Format("gesperrt: {0} Sekunden", secondsToWait);
				IsLocked = true;
			}
		}

		public override void OK()
		{
			// Readers of ExtendedResults depend on this order: index 0 is the user name and index
			// 1 is the password.
			var result = new List<object>()
			{
				UserName,
				Password.ToSecureString()
			};

			ExtendedMessageBoxResult = new ExtendedMessageBoxResult(MessageBoxResult.OK, result);
			base.OK();
		}

		/// <summary>
		/// Enabled only while HasErrors reports none, so both required fields must be filled.
		/// </summary>
		public bool CanOK()
		{
			if (HasErrors() == false)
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
		public virtual string UserName { get; set; }
		public virtual string Password { get; set; }
		public virtual string Password_NullText { get; protected set; }
		public virtual bool IsLocked { get; protected set; }

		#endregion

		#region Protected Methods

		protected override void OnParameterChanged()
		{
			base.OnParameterChanged();

			// Only a boxed int starts the lock. A value of 2 becomes 6 seconds, while zero or a
			// negative value leaves the dialog unlocked.
			if (Parameter.GetType() == typeof(int))
			{
				secondsToWait = (int)Parameter;
				secondsToWait *= 3;

				if (secondsToWait > 0)
				{
					Password_NullText = string.Format("gesperrt: {0} Sekunden", secondsToWait);
					IsLocked = true;
					dispatcherTimer.Start();
				}
			}
		}
		#endregion

		#region private variables
		private DispatcherTimer dispatcherTimer;
		private double secondsToWait;
		#endregion
	}
}
