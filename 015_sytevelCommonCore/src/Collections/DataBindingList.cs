/*
 * Wraps BindingList so that bulk changes can be made without one ListChanged event per item.
 * BeginUpdate turns notifications off. EndUpdate turns them back on without firing anything, so a
 * caller follows EndUpdate with Refresh to send a single reset to bound controls. The calls don't
 * nest: one EndUpdate re-enables events after any number of BeginUpdate calls. ToString joins the
 * type name and a per-instance GUID so that trace lines can tell instances apart.
 */
namespace sytevel.Common.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using NLog;

    public class DataBindingList<TData> : BindingList<TData>, IDataBindingList, IDataBindingList<TData>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger ();
        /// <summary>
        /// GUID in "N" format, which is 32 hex digits without hyphens; it is fixed for the lifetime
        /// of the instance.
        /// </summary>
        private string identity = Guid.NewGuid ().ToString ("N");

        public DataBindingList ()
        {
            this.AllowNew = true;
            this.AllowRemove = true;
            RaiseListChangedEvents = true;
        }

        /// <summary>
        /// BindingList wraps the given list instead of copying it, so edits made through this
        /// instance change that list.
        /// </summary>
        public DataBindingList (IList<TData> list) : base (list)
        {
            this.AllowNew = true;
            this.AllowRemove = true;
            RaiseListChangedEvents = true;
        }

        public override string ToString()
        {
            return $"{GetType().Name} - {identity}";
        }

        bool IDataBindingList.RaiseListChangedEvents
        {
            get => RaiseListChangedEvents;
            set => RaiseListChangedEvents = value;
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // While updates are off, events are dropped here rather than queued, so nothing is
            // replayed after EndUpdate.
            if (RaiseListChangedEvents)
            {
                logger.Trace("{0} - OnListChanged, RaiseListChangedEvents: '{1}'", ToString(), RaiseListChangedEvents);
                base.OnListChanged(e);
            }
        }

        /// <summary>
        /// Only switches notifications off; the items can still be changed freely until EndUpdate.
        /// </summary>
        public void BeginUpdate ()
        {
            RaiseListChangedEvents = false;
            logger.Trace("{0} - BeginUpdate", ToString());
        }

        public void EndUpdate ()
        {
            RaiseListChangedEvents = true;
            logger.Trace("{0} - EndUpdate", ToString());
        }

        public void Refresh ()
        {
            if (RaiseListChangedEvents)
            {
                ResetBindings ();
            }
        }

        /// <summary>
        /// Refills in place, so this instance and any list it wraps stay the binding target. With
        /// events on, this fires a reset for Clear plus one ItemAdded per item; wrap it in
        /// BeginUpdate, EndUpdate and Refresh to get a single reset.
        /// </summary>
        public void UpdateSourceCollection (IList<TData> list)
        {
            this.Clear ();
            foreach (var item in list)
            {
                base.Add (item);
            }
        }
    }
}
