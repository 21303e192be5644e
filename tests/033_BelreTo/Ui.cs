using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace sytevel.Tests.BelreTo
{
	/// <summary>
	/// What a user does with the controls: clicks, double clicks, menu choices by keyboard.
	/// </summary>
	internal static class Ui
	{
		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		public static void Raise(Control control, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		public static void Click(Control control)
		{
			Raise(control, "OnClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
		}

		/// <summary>Opens the control's context menu and picks item index with Down keys and Enter.</summary>
		public static void ChooseFromMenu(Control control, int index)
		{
			ContextMenu menu = control.ContextMenu;
			MethodInfo processCmdKey = typeof(Menu).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
			EventHandler popup = null;
			popup = (s, e) => control.BeginInvoke(new MethodInvoker(() =>
			{
				menu.Popup -= popup;
				for (int i = 0; i <= index + 1; i++)
				{
					Keys key = i <= index ? Keys.Down : Keys.Enter;
					processCmdKey.Invoke(menu, new object[] { Message.Create(IntPtr.Zero, 0x100, (IntPtr)key, IntPtr.Zero), key });
				}
			}));
			menu.Popup += popup;
			menu.Show(control, new System.Drawing.Point(5, 5));
		}

		public static void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}
