/*
 * Holds auto-complete suggestions in an XPO object that is never persisted. A derived type assigns
 * Query, and ReloadCollection runs it and publishes the distinct results as a new
 * ObservableCollection. Instances are keyed by Identity, which defaults to the concrete type's
 * full name. So instances of one derived type share a key unless Identity is set.
 */
namespace sytevel.Common.Core.Xpo
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using DevExpress.Xpo;

    public class AlternativeValuesChangedEventArgs : EventArgs
    {
        public AlternativeValuesChangedEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }

    #region Context<T>
    [NonPersistentAttribute]
    public abstract class AutoCompleteContext : NonPersistentBaseEntity, IAutoCompleteContext
    {
        private string identity;
        private IQueryable<string> query;
        private ObservableCollection<string> valueCollection;

        public AutoCompleteContext(Session session) : base(session)
        {
        }

        /// <summary>
        /// Size(-1) leaves the key column unlimited in length, and XmlIgnore keeps the key out of
        /// XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Key]
        [Persistent("Identity"), Size(-1)]
        public string Identity
        {
            get { return identity; }
            protected internal set
            {
                SetPropertyValue<string>("Identity", ref identity, value);
            }
        }

        [NonPersistent]
        public IQueryable<string> Query
        {
            get { return query; }
            protected set
            {
                SetPropertyValue<IQueryable<string>>("Query", ref query, value);
            }
        }

        protected void OnQueryChanged()
        {
            ReloadCollection();
        }

        [NonPersistent]
        public ObservableCollection<string> ValueCollection
        {
            get { return valueCollection; }
            protected set
            {
                SetPropertyValue<ObservableCollection<string>>("ValueCollection", ref valueCollection, value);
            }
        }

        public override string GetIdentity()
        {
            return Identity;
        }

        public void ReloadCollection()
        {
            // Query must be set first. ToList executes it, Distinct drops repeated strings, and
            // assigning a new collection instead of changing the old one makes SetPropertyValue
            // raise the change for ValueCollection.
            ValueCollection = new ObservableCollection<string>(Query.ToList().Distinct());
        }

        public override void AfterConstruction()
        {
            if (string.IsNullOrEmpty(identity))
            {
                // Writes the field directly, so no change notification fires. A derived class
                // Cities in namespace N gets the identity "N.Cities".
                identity = GetType().FullName;
            }

            base.AfterConstruction();
        }

        #region IEntity
        /// <summary>
        /// The explicit IEntity.Changed forwards to the base Changed event, so handlers added
        /// through either one end up on the same event.
        /// </summary>
        event ObjectChangeEventHandler IEntity.Changed
        {
            add { base.Changed += value; }
            remove { base.Changed -= value; }
        }
        #endregion
    }
    #endregion
}
