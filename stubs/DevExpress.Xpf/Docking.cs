// Plain stand-in for DevExpress.Xpf.Docking, DevExpress.Xpf.LayoutControl and DevExpress.Xpf.Bars
// (DevExpress WPF docking, layout and bars): document panels hosted by a document manager service,
// the layout group, and the popup menu the editors open, with the members the WPF parts call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.Docking
{
    /// <summary>The panel of a document tab; its content is the view.</summary>
    public class DocumentPanel : ContentControl
    {
    }

    /// <summary>A document of the docking document service: its panel shows the view, whose
    /// DataContext is the document's view model.</summary>
    public class DockingDocument : IDocument, IDocumentOwner
    {
        private readonly DockingDocumentUIService service;

        internal DockingDocument(DockingDocumentUIService service, DocumentPanel panel)
        {
            this.service = service;
            DocumentPanel = panel;
        }

        public DocumentPanel DocumentPanel { get; private set; }

        public object Id { get; set; }

        public object Title { get; set; }

        public object Content => (DocumentPanel.Content as FrameworkElement)?.DataContext ?? DocumentPanel.Content;

        public void Show()
        {
            service.Activate(this);
        }

        public void Close(bool force = true)
        {
            var documentContent = Content as IDocumentContent;
            if (!force && documentContent != null)
            {
                var e = new CancelEventArgs();
                documentContent.OnClose(e);
                if (e.Cancel) return;
            }

            service.Remove(this);
            documentContent?.OnDestroy();
        }

        void IDocumentOwner.Close(IDocumentContent documentContent, bool force)
        {
            Close(force);
        }
    }

    /// <summary>Creates documents from view names (ViewLocator) and keeps them with the active one.</summary>
    public class DockingDocumentUIService : ServiceBase, IDocumentManagerService
    {
        private readonly List<DockingDocument> documents = new List<DockingDocument>();
        private IDocument activeDocument;

        public event ActiveDocumentChangedEventHandler ActiveDocumentChanged;

        private TabControl documentGroup;

        /// <summary>Where the panels are shown; the tab the user selects makes its document the active one.</summary>
        public TabControl DocumentGroup
        {
            get { return documentGroup; }
            set
            {
                documentGroup = value;
                if (documentGroup == null) return;
                documentGroup.SelectionChanged += (s, e) =>
                {
                    if (e.OriginalSource == documentGroup && documentGroup.SelectedItem is TabItem tab)
                        ActiveDocument = documents.FirstOrDefault(d => d.DocumentPanel == tab.Content) ?? ActiveDocument;
                };
            }
        }

        public IEnumerable<IDocument> Documents => documents.ToList();

        public IDocument ActiveDocument
        {
            get { return activeDocument; }
            set
            {
                if (activeDocument == value) return;
                var old = activeDocument;
                activeDocument = value;
                if (DocumentGroup != null && value is DockingDocument document) DocumentGroup.SelectedItem = FindTab(document);
                ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(old, value));
            }
        }

        public IDocument CreateDocument(string documentType, object parameter, object parentViewModel)
        {
            var view = ViewLocator.Default.ResolveView(documentType) as FrameworkElement
                ?? throw new InvalidOperationException($"The view '{documentType}' cannot be found.");
            var viewModel = view.DataContext;
            if (viewModel is ISupportParentViewModel child) child.ParentViewModel = parentViewModel;
            if (viewModel is ISupportParameter withParameter) withParameter.Parameter = parameter;
            var document = new DockingDocument(this, new DocumentPanel { Content = view });
            if (viewModel is IDocumentContent content)
            {
                content.DocumentOwner = document;
                document.Title = content.Title;
            }

            documents.Add(document);
            DocumentGroup?.Items.Add(new TabItem { Header = document.Title, Content = document.DocumentPanel });
            return document;
        }

        internal void Activate(DockingDocument document)
        {
            ActiveDocument = document;
        }

        internal void Remove(DockingDocument document)
        {
            documents.Remove(document);
            var tab = FindTab(document);
            if (tab != null) DocumentGroup.Items.Remove(tab);
            if (ActiveDocument == document) ActiveDocument = documents.LastOrDefault();
        }

        private TabItem FindTab(DockingDocument document)
        {
            return DocumentGroup?.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == document.DocumentPanel);
        }
    }
}

namespace DevExpress.Xpf.LayoutControl
{
    public class LayoutGroup : StackPanel
    {
    }
}

namespace DevExpress.Xpf.Bars
{
    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarButtonItem item)
        {
            Item = item;
        }

        public BarButtonItem Item { get; private set; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarButtonItem : FrameworkContentElement
    {
        public event ItemClickEventHandler ItemClick;

        public object Content { get; set; }

        internal void RaiseItemClick()
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    /// <summary>Shows its items as a context menu at the given element.</summary>
    public class PopupMenu : FrameworkContentElement
    {
        public ObservableCollection<BarButtonItem> Items { get; } = new ObservableCollection<BarButtonItem>();

        public void ShowPopup(UIElement placementTarget)
        {
            var menu = new ContextMenu { PlacementTarget = placementTarget };
            foreach (var item in Items)
            {
                var menuItem = new MenuItem { Header = item.Content };
                menuItem.Click += (s, e) => item.RaiseItemClick();
                menu.Items.Add(menuItem);
            }

            menu.IsOpen = true;
        }
    }

    public class BarManager : Control
    {
        public static readonly DependencyProperty DXContextMenuProperty =
            DependencyProperty.RegisterAttached("DXContextMenu", typeof(PopupMenu), typeof(BarManager));
    }
}
