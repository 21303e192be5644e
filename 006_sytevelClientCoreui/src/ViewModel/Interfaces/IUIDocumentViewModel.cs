/*
 * Describes how a document panel hosting a view model looks and behaves. It covers the ribbon
 * context, caption and icon, and read-only Allow and Show flags for docking, sizing and window
 * buttons. It also has a close request and an id for stored layout settings.
 */
using System.Windows.Media;

namespace sytevel.Client.Core.ui.ViewModel.Interfaces {
    public interface IUIDocumentViewModel {
        string RibbonBarContext { get; }
        string Caption { get; }
        ImageSource CaptionImage { get; }
        bool AllowActivate { get; }
        bool AllowClose { get; }
        bool AllowContextMenu { get; }
        bool AllowDock { get; }
        bool AllowDrag { get; }
        bool AllowDrop { get; }
        bool AllowFloat { get; }
        bool AllowHide { get; }
        bool AllowMaximize { get; }
        bool AllowMinimize { get; }
        bool AllowMove { get; }
        bool AllowRename { get; }
        bool AllowRestore { get; }
        bool AllowSelection { get; }
        bool AllowSizing { get; }
        bool ShowBorder { get; }
        bool ShowCaption { get; }
        bool ShowCaptionImage { get; }
        bool ShowCloseButton { get; }
        bool ShowPinButton { get; }
        bool ShowControlBox { get; }

        /// <summary>
        /// force defaults to true, so a caller that passes no argument asks for a forced close and
        /// gets a bool back.
        /// </summary>
        bool Close(bool force = true);

        string LayoutSettingsId { get; }
    }
}
