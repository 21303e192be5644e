using System.Drawing;
using System.Windows.Forms;

namespace TSScan_Server
{
    /// <summary>
    /// MessageBox helper that keeps the dialog above other windows by giving it a top-most owner
    /// form.
    /// </summary>
    public class TopMostMessageBox
    {
        public static DialogResult Show(string message)
        {
            return Show(message, string.Empty, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
        {
            //Create a new Form that will serve as the parent of the MessageBox.
            Form topmostForm = new Form();
            // A 1x1 owner placed at the screen edge so that the owner itself is barely seen; only
            // the message box should appear.
            topmostForm.Size = new Size(1, 1);
            topmostForm.StartPosition = FormStartPosition.Manual;
            //Form is shown at bottom, right corner of the screen
            Rectangle rect = SystemInformation.VirtualScreen;
            // Bottom is passed as X and Right as Y; both place the form past the virtual screen
            // edge.
            topmostForm.Location = new System.Drawing.Point(rect.Bottom + 10, rect.Right + 10);

            //shows the form at the bottom right corner

            topmostForm.Show();
            // Keep the form top-most.
            topmostForm.Focus();
            topmostForm.BringToFront();
            // TopMost is set after Show, so the owner is created before it is raised; the dialog
            // inherits top-most placement from its owner.
            topmostForm.TopMost = true;

            // Display the MessageBox as a top-most dialog.
            DialogResult result = MessageBox.Show(topmostForm, message, title, buttons);

            //Clean up.
            topmostForm.Dispose();

            // The owner is disposed before returning, so each call creates and releases its own
            // form.
            return result;
        }
    }
}
