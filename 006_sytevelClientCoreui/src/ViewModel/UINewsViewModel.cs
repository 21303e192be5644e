/*
 * Pages through the relevant messages of a MessageCenterSettings parameter, showing the one at
 * currentMessageCounter as CurrentMessage. OnParameterChanged picks the starting index. Previous
 * and Next move the index, while their Can methods disable the buttons at either end. Close saves
 * the settings once when the window closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using sytevel.Client.Core.ui.Launcher;
using sytevel.Client.Core.ui.ViewModel.Interfaces;

namespace sytevel.Client.Core.ui.ViewModel
{
    [POCOViewModel]
    public class UINewsViewModel : UIViewModel
    {
        /// <summary>
        /// Index into RelevantMessageSettings. It equals Count when every message is skipped, and
        /// in that case CurrentMessage stays null.
        /// </summary>
        private int currentMessageCounter = 0;
		private MessageCenterSettings messageCenterSettings;

		public static UINewsViewModel Create()
        {
            return ViewModelSource.Create<UINewsViewModel>();
        }

        public UINewsViewModel()
        {
			this.Title = "Nachrichten - Software für Therapeuten";
		}

		#region Properties
		public virtual string Title { get; protected set; }

		public virtual MessageSettings CurrentMessage { get; protected set; }
		#endregion

		#region Commands
		/// <summary>
		/// Previous and Next step by one without checking DoNotShowAgain, so a flagged message that
		/// comes after the first unflagged one is still shown.
		/// </summary>
		public void Previous()
		{
			if(this.currentMessageCounter > 0)
			{
				this.currentMessageCounter--;
				this.CurrentMessage = this.messageCenterSettings.RelevantMessageSettings[currentMessageCounter];
			}
		}

		public bool CanPrevious()
		{
			if(this.currentMessageCounter > 0 && this.messageCenterSettings.RelevantMessageSettings.Count() > 1)
			{
				return true;
			}

			return false;
		}

		public void Next()
		{
			if(this.currentMessageCounter < this.messageCenterSettings.RelevantMessageSettings.Count() - 1)
			{
				this.currentMessageCounter++;
				this.CurrentMessage = this.messageCenterSettings.RelevantMessageSettings[currentMessageCounter];
			}
		}

		public bool CanNext()
		{
			if(this.currentMessageCounter < this.messageCenterSettings.RelevantMessageSettings.Count() - 1 && this.messageCenterSettings.RelevantMessageSettings.Count() > 1)
			{
				return true;
			}

			return false;
		}

		private bool isClosing = false;

		/// <summary>
		/// The first closing attempt saves the settings and lets the window close. Every later
		/// attempt on this instance is cancelled.
		/// </summary>
		public void Close(CancelEventArgs e)
		{
			if(this.isClosing == false)
			{
				this.isClosing = true;
				this.messageCenterSettings.Save();
			}
			else
			{
				e.Cancel = true;
			}
		}

		public void Exit()
		{
			this.CurrentWindowService.Close();
		}

		public bool CanExit()
		{
			return true;
		}
		#endregion

		#region UIViewModel Implementation
		protected override void OnParameterChanged()
		{
			base.OnParameterChanged();

			// The check needs the exact type, so a subclass of MessageCenterSettings is ignored.
			// The loop skips leading DoNotShowAgain messages only; for example, flags true, true,
			// false, true leave the counter at 2 and show the third message.
			if (this.Parameter != null && this.Parameter.GetType() == typeof(MessageCenterSettings))
			{
				this.messageCenterSettings = this.Parameter as MessageCenterSettings;

				foreach(MessageSettings messageSettings in this.messageCenterSettings.RelevantMessageSettings)
				{
					if(messageSettings.DoNotShowAgain == true)
					{
						this.currentMessageCounter++;
					}
					else
					{
						break;
					}
				}

				// If every message is marked DoNotShowAgain, the counter equals Count and no
				// message is shown.
				if(this.currentMessageCounter < this.messageCenterSettings.RelevantMessageSettings.Count())
				{
					this.CurrentMessage = this.messageCenterSettings.RelevantMessageSettings[currentMessageCounter];
				}

			}
		}
		#endregion
	}
}
