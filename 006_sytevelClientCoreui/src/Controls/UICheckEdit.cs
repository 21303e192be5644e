/*
 * A CheckEdit subtype that adds nothing to its base class.
 */
using System.Windows;
using DevExpress.Xpf.Editors;

namespace sytevel.Client.Core.ui.Controls
{
    public class UICheckEdit : CheckEdit
    {
    }
}
