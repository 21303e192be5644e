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
    /// <summary>A document tab: its content is the view, whose DataContext is the document's view model.</summary>
    public class DocumentPanel : ContentControl, IDocument, IDocumentOwner
    {
        internal DockingDocumentUIService Service { get; set; }

        public object Id { get; set; }

        public object Title { get; set; }

        object IDocument.Content => (Content as FrameworkElement)?.DataContext ?? Content;

        public void Show()
        {
            Service?.Activate(this);
        }

        public void Close(bool force = true)
        {
            var documentContent = ((IDocument)this).Content as IDocumentContent;
            if (!force && documentContent != null)
            {
                var e = new CancelEventArgs();
                documentContent.OnClose(e);
                if (e.Cancel) return;
            }

            Service?.Remove(this);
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
        private readonly List<DocumentPanel> documents = new List<DocumentPanel>();
        private IDocument activeDocument;

        public event ActiveDocumentChangedEventHandler ActiveDocumentChanged;

        /// <summary>Where the panels are shown.</summary>
        public TabControl DocumentGroup { get; set; }

        public IEnumerable<IDocument> Documents => documents.ToList();

        public IDocument ActiveDocument
        {
            get { return activeDocument; }
            set
            {
                if (activeDocument == value) return;
                var old = activeDocument;
                activeDocument = value;
                if (DocumentGroup != null && value is DocumentPanel panel) DocumentGroup.SelectedItem = FindTab(panel);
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
            var panel = new DocumentPanel { Content = view, Service = this };
            if (viewModel is IDocumentContent content)
            {
                content.DocumentOwner = panel;
                panel.Title = content.Title;
            }

            documents.Add(panel);
            DocumentGroup?.Items.Add(new TabItem { Header = panel.Title, Content = panel });
            return panel;
        }

        internal void Activate(DocumentPanel panel)
        {
            ActiveDocument = panel;
        }

        internal void Remove(DocumentPanel panel)
        {
            documents.Remove(panel);
            var tab = FindTab(panel);
            if (tab != null) DocumentGroup.Items.Remove(tab);
            if (ActiveDocument == panel) ActiveDocument = documents.LastOrDefault();
        }

        private TabItem FindTab(DocumentPanel panel)
        {
            return DocumentGroup?.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == panel);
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

        public static PopupMenu GetDXContextMenu(DependencyObject d) => (PopupMenu)d.GetValue(DXContextMenuProperty);
        public static void SetDXContextMenu(DependencyObject d, PopupMenu value) => d.SetValue(DXContextMenuProperty, value);
    }
}
