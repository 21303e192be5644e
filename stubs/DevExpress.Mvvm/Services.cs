// Stand-in for the service contracts and the service container of DevExpress.Mvvm (DevExpress.Mvvm
// library): parent/parameter contracts of view models, document, splash screen and window services,
// and a container that looks services up locally, in the parent view models and in ServiceContainer.Default.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DevExpress.Mvvm
{
    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface ISupportParameter
    {
        object Parameter { get; set; }
    }

    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public enum ServiceSearchMode
    {
        PreferLocal,
        LocalOnly,
        PreferParents
    }

    public interface IServiceContainer
    {
        void RegisterService(object service, bool yieldToParent = false);
        void RegisterService(string key, object service, bool yieldToParent = false);
        T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
        T GetService<T>(string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
        object GetService(Type type, string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal);
    }

    /// <summary>
    /// Services registered for one view model. A search that does not find the service here (or
    /// prefers the parents) asks the container of the owner's parent view model, then Default.
    /// </summary>
    public class ServiceContainer : IServiceContainer
    {
        private class Entry
        {
            public string Key;
            public object Service;
            public bool YieldToParent;
        }

        private readonly object owner;
        private readonly List<Entry> entries = new List<Entry>();

        public static IServiceContainer Default { get; set; } = new ServiceContainer(null);

        public ServiceContainer(object owner)
        {
            this.owner = owner;
        }

        public void RegisterService(object service, bool yieldToParent = false)
        {
            RegisterService(null, service, yieldToParent);
        }

        public void RegisterService(string key, object service, bool yieldToParent = false)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            lock (entries)
            {
                entries.RemoveAll(e => e.Service == service || (key != null && e.Key == key));
                entries.Add(new Entry { Key = key, Service = service, YieldToParent = yieldToParent });
            }
        }

        public T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
        {
            return (T)GetService(typeof(T), null, searchMode);
        }

        public T GetService<T>(string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
        {
            return (T)GetService(typeof(T), key, searchMode);
        }

        public object GetService(Type type, string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal)
        {
            object local = FindLocal(type, key, false);
            object yielding = local == null ? FindLocal(type, key, true) : null;
            if (searchMode == ServiceSearchMode.LocalOnly)
            {
                return local ?? yielding;
            }

            if (searchMode == ServiceSearchMode.PreferLocal && local != null)
            {
                return local;
            }

            object fromParent = GetParentContainer()?.GetService(type, key, searchMode);
            return fromParent ?? local ?? yielding ?? (this == Default ? null : Default.GetService(type, key, ServiceSearchMode.LocalOnly));
        }

        private object FindLocal(Type type, string key, bool yieldToParent)
        {
            lock (entries)
            {
                return entries.LastOrDefault(e => e.YieldToParent == yieldToParent && type.IsInstanceOfType(e.Service) && (key == null || e.Key == key))?.Service;
            }
        }

        private IServiceContainer GetParentContainer()
        {
            var parent = (owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices;
            return parent == null || parent == owner ? null : parent.ServiceContainer;
        }
    }

    public interface ISplashScreenService
    {
        bool IsSplashScreenActive { get; }
        void ShowSplashScreen(string documentType);
        void HideSplashScreen();
        void SetSplashScreenState(object state);
        void SetSplashScreenProgress(double progress, double maxProgress);
    }

    public interface ICurrentWindowService
    {
        void Close();
    }

    public interface IDocumentOwner
    {
        void Close(IDocumentContent documentContent, bool force = true);
    }

    public interface IDocumentContent
    {
        IDocumentOwner DocumentOwner { get; set; }
        object Title { get; }
        void OnClose(CancelEventArgs e);
        void OnDestroy();
    }

    public interface IDocument
    {
        object Id { get; set; }
        object Content { get; }
        object Title { get; set; }
        void Show();
        void Close(bool force = true);
    }

    public class ActiveDocumentChangedEventArgs : EventArgs
    {
        public ActiveDocumentChangedEventArgs(IDocument oldDocument, IDocument newDocument)
        {
            OldDocument = oldDocument;
            NewDocument = newDocument;
        }

        public IDocument OldDocument { get; private set; }
        public IDocument NewDocument { get; private set; }
    }

    public delegate void ActiveDocumentChangedEventHandler(object sender, ActiveDocumentChangedEventArgs e);

    public interface IDocumentManagerService
    {
        IDocument ActiveDocument { get; set; }
        IEnumerable<IDocument> Documents { get; }
        event ActiveDocumentChangedEventHandler ActiveDocumentChanged;

        /// <summary>Creates the view named documentType with a view model for it; parameter and
        /// parent view model are handed to that view model.</summary>
        IDocument CreateDocument(string documentType, object parameter, object parentViewModel);
    }

    public static class DocumentManagerServiceExtensions
    {
        public static IDocument FindDocumentById(this IDocumentManagerService service, object id)
        {
            return service.Documents.FirstOrDefault(document => Equals(document.Id, id));
        }
    }
}
