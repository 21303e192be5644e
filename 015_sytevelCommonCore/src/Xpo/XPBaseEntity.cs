/*
 * Abstract base for XPO entities that hooks into the object life cycle and adds per-property UI
 * state and rule handling. A property change goes from SetPropertyValue into the sealed OnChanged.
 * OnChanged does nothing while the object is loading; otherwise it calls the OnPropertyChanged
 * hook, then any On<Property>Changed method found by reflection, then per-property validation, and
 * then hands on to XPO. Validation rules, deletion rules and after-delete actions are each built
 * lazily from overridable hooks and can be reset to force a rebuild. Read-only flags and
 * alternative values are cleared when the owning session is disposed.
 */
using DevExpress.Xpo;

using NLog;

using sytevel.Common.Attributes;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Xpo.Enumerations;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Data.Enumerations;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace sytevel.Common.Core.Xpo
{
    [NonPersistent]
    public abstract partial class XPBaseEntity : XPBaseObject, IEntity, IXPSessionProvider, IXPNotifyDataErrorInfo, INotifyDataErrorInfo,
        ISupportObjectDescriptor, ISupportIdDescriptor, ISupportSessionDescriptor, ISupportEntityServer, ISupportLegacyEntityCompatibility,
        ISupportValidate, ISupportExecutionContext,
        ISupportRuleViolationObjectDescription, ISupportCheckDeletionRules, ISupportIsReadOnly,
        ISupportValidationInternal, ISupportDeletionRulesInternal
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void BuildMetadata(XPMetadataBuilder<XPBaseEntity> builder)
        {
        }


        /// <summary>
        /// Per-property read-only flags; a name with no entry counts as not read-only in
        /// IsPropertyReadOnly.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> readOnlyProperties = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// One list per property name, created on the first add and kept after a clear;
        /// GetAlternativePropertyValues returns this same list, so callers see later changes.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<object>> alternativePropertyValues = new ConcurrentDictionary<string, List<object>>();
        /// <summary>
        /// Per-property error lists; HasErrors reads them, and
        /// IXPNotifyDataErrorInfo.GetValidationErrors returns the dictionary itself for other code
        /// to fill.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<ValidationErrorInfo>> validationErrors = new ConcurrentDictionary<string, List<ValidationErrorInfo>>();

        public XPBaseEntity(Session session) : base(session)
        {
            // This handler calls OnSessionDisposed, and it keeps the entity reachable from the
            // session for as long as the session lives.
            Session.Disposed += (s, e) => { OnSessionDisposed(); };
        }

        /// <summary>
        /// Forwards to the virtual GetIdentity, so each subclass decides which value is the
        /// identity; the base version returns an empty string.
        /// </summary>
        string IEntity.Identity
        {
            get
            {
                return GetIdentity();
            }
        }

        event ObjectChangeEventHandler IEntity.Changed
        {
            add
            {
                base.Changed += value;
            }

            remove
            {
                base.Changed -= value;
            }
        }

        [XmlIgnore]
        [NonPersistent]
        public string DisplayCaption
        {
            get
            {
                return GetCaption();
            }
        }

        /// <summary>
        /// The default caption is the type-and-identity text: an Order with identity abc gives
        /// "Order (abc)". With an empty identity, ToString falls back to XPO's base text.
        /// </summary>
        protected virtual string GetCaption()
        {
            return ToString(StringFormat.ObjectTypeAndIdentity);
        }

        [XmlIgnore]
        [NonPersistent]
        public string DisplayImageSourceString
        {
            get
            {
                return GetImageSourceString();
            }
        }


        protected virtual string GetImageSourceString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Read from Session.IsNewObject in AfterConstruction and again in OnSaved. Because it is
        /// set through SetPropertyValue, each change passes through OnChanged and its validation.
        /// </summary>
        [NonPersistent]
        public bool IsNewObject
        {
            get { return isNewObject; }
            private set
            {
                SetPropertyValue($"{nameof(IsNewObject)}", ref isNewObject, value);
            }
        }
        private bool isNewObject;

        [NonPersistent]
        public bool IsModified
        {
            // The stored flag is only one source. An object the session still has queued for
            // saving or deleting reads as modified even after the flag is set to false.
            get { return isModified || Session.IsObjectToSave(this) || Session.IsObjectToDelete(this); }
            set
            {
                SetPropertyValue($"{nameof(IsModified)}", ref isModified, value);
            }
        }
        private bool isModified;

        /// <summary>
        /// DoNotTrackChanges makes TriggerObjectChanged raise only a PropertyChanged event for this
        /// property instead of the full XPO object change.
        /// </summary>
        [DoNotTrackChanges]
        [NonPersistent]
        public bool IsNewTZalraviaEntity
        {
            get { return _isNewTZalraviaEntity; }
            set
            {
                SetPropertyValue($"{nameof(IsNewTZalraviaEntity)}", ref _isNewTZalraviaEntity, value);
            }
        }
        private bool _isNewTZalraviaEntity;

        public override void AfterConstruction()
        {
            IsNewObject = Session.IsNewObject(this);

            this.Validate(true);
            base.AfterConstruction();
        }

        protected override void OnSaved()
        {
            // The base step runs first; after that the session no longer counts the saved object
            // as new, so IsNewObject turns false.
            base.OnSaved();

            IsNewObject = Session.IsNewObject(this);
        }

        /// <summary>
        /// Raises a change for the property itself, so bound views read IsPropertyReadOnly again.
        /// Nothing is raised when the flag keeps its value, but the first call for a name raises
        /// even when the value is false.
        /// </summary>
        protected void SetPropertyReadOnly(string propertyName, bool isReadOnly)
        {
            if (readOnlyProperties.TryGetValue(propertyName, out bool currentValue))
            {
                if (currentValue != isReadOnly)
                {
                    readOnlyProperties[propertyName] = isReadOnly;
                    RaisePropertyChangedEvent(propertyName);
                }
            }
            else
            {
                readOnlyProperties.TryAdd(propertyName, isReadOnly);
                this.RaisePropertyChangedEvent(propertyName);
            }
        }

        public event EventHandler<AlternativeValuesChangedEventArgs> AlternativeValuesChanged;

        protected void AddAlternativePropertyValue(string propertyName, object value)
        {
            // Ignores null and empty strings. Any other value is stored once per property, with
            // equality decided by Equals through Contains. The event still fires for a duplicate:
            // adding "A" twice stores one "A" and raises two events, while adding "" raises none.
            if ((value != null && value.GetType() == typeof(string) && !string.IsNullOrEmpty((string)value)) || (value != null && value.GetType() != typeof(string)))
            {
                List<object> propertyValues = null;
                if (alternativePropertyValues.TryGetValue(propertyName, out propertyValues))
                {
                    if (!propertyValues.Contains(value))
                    {
                        propertyValues.Add(value);
                    }
                }
                else
                {
                    propertyValues = new List<object>();
                    propertyValues.Add(value);
                    alternativePropertyValues.TryAdd(propertyName, propertyValues);
                }

                AlternativeValuesChanged?.Invoke(this, new AlternativeValuesChangedEventArgs(propertyName));
            }
        }

        protected void RemoveAlternativePropertyValue(string propertyName, object value)
        {
            List<object> propertyValues = null;
            // Raises the event only when the value was present; List.Remove drops the first equal
            // entry.
            if (alternativePropertyValues.TryGetValue(propertyName, out propertyValues) && propertyValues.Contains(value))
            {
                propertyValues.Remove(value);

                AlternativeValuesChanged?.Invoke(this, new AlternativeValuesChangedEventArgs(propertyName));
            }
        }

        protected void ClearAlternativePropertyValues(string propertyName)
        {
            List<object> propertyValues = null;
            // Empties the list but keeps the key, and raises the event whenever the key exists,
            // even if the list was already empty.
            if (alternativePropertyValues.TryGetValue(propertyName, out propertyValues))
            {
                propertyValues.Clear();

                AlternativeValuesChanged?.Invoke(this, new AlternativeValuesChangedEventArgs(propertyName));
            }
        }

        public List<object> GetAlternativePropertyValues(string propertyName)
        {
            // Returns null for a property that never received a value.
            List<object> propertyValues = null;
            alternativePropertyValues.TryGetValue(propertyName, out propertyValues);
            return propertyValues;
        }

        public bool IsPropertyReadOnly(string propertyName)
        {
            bool isReadOnly = false;
            bool propertyReadOnly = false;
            if (readOnlyProperties.TryGetValue(propertyName, out propertyReadOnly))
            {
                isReadOnly = propertyReadOnly;
            }

            return isReadOnly;
        }

        protected override void OnSaving()
        {
            // Deleted objects skip validation, so invalid values do not block saving a delete;
            // every other object is validated before XPO's saving step.
            if (!IsDeleted)
            {
                Validate();
            }

            base.OnSaving();
        }

        protected override void OnLoaded()
        {
            // OnChanged ignores changes while the object is loading, so loaded values are first
            // validated here.
            this.Validate(true);
            base.OnLoaded();
            _logger.Trace("loaded Entity: '{0}' in Session: '{1}'", ToString(StringFormat.ObjectTypeAndIdentity), Session);
        }

        public void QueryDelete()
        {
            CheckDeletionRules();
        }

        public override string ToString()
        {
            return ToString(StringFormat.DisplayCaption);
        }

        /// <summary>
        /// Tries the requested format and falls back to XPO's ToString when that format's text is
        /// empty. With ObjectTypeAndIdentity and no identity, as in this base class, the base text
        /// is returned.
        /// </summary>
        public string ToString(StringFormat stringFormat)
        {
            if (stringFormat == StringFormat.DisplayCaption && !string.IsNullOrEmpty(DisplayCaption))
            {
                return DisplayCaption;
            }

            if (stringFormat == StringFormat.ObjectTypeAndIdentity && !string.IsNullOrEmpty(GetIdentity()))
            {
                return $"{GetType().Name} ({GetIdentity()})";
            }

            return base.ToString();
        }

        public virtual string GetIdentity()
        {
            return string.Empty;
        }

        /// <summary>
        /// The hash follows the identity: a null identity gives 0, while an empty one gives the
        /// hash of the empty string.
        /// </summary>
        public override int GetHashCode()
        {
            if (((IEntity)this).Identity != null)
            {
                return ((IEntity)this).Identity.GetHashCode();
            }

            return 0;
        }

        protected void SetForeignEntityPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue) where T : class, IEntity
        {
            // Stores a clone of newValue made for this entity's session, not newValue itself, and
            // sets it through SetPropertyValue so the usual change path runs.
            var cloneValue = newValue.Clone(this.Session, false, true);
            SetPropertyValue(propertyName, ref propertyValueHolder, cloneValue);
        }

        /// <summary>
        /// Sealed so that every change runs the same sequence; subclasses hook in through
        /// OnPropertyChanged or a named method. Because of the early return, no hook, validation or
        /// XPO change handling runs during loading.
        /// </summary>
        protected sealed override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            if (IsLoading)
                return;

            OnPropertyChanged(propertyName, oldValue, newValue);

            InvokeOnChanged(propertyName, oldValue, newValue);

            this.Validate(propertyName, true, true);


            base.OnChanged(propertyName, oldValue, newValue);
        }

        private void InvokeOnChanged(string propertyName, object oldValue, object newValue)
        {
            // Looks up On<Property>Changed by name, public or not, on the runtime type; for
            // "Price" it calls OnPriceChanged(old, new) or OnPriceChanged(). Methods with one
            // parameter or more than two are skipped silently. The two-parameter form receives
            // both values as objects, so its parameter types must accept them.
            var onPropertyChangedMethod = GetType().GetMethod($"On{propertyName}Changed", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (onPropertyChangedMethod != null && onPropertyChangedMethod.GetParameters().Count() == 2)
            {
                onPropertyChangedMethod.Invoke(this, new object[] { oldValue, newValue });
            }
            else if (onPropertyChangedMethod != null && onPropertyChangedMethod.GetParameters().Count() == 0)
            {
                onPropertyChangedMethod.Invoke(this, null);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
        }

        protected sealed override void TriggerObjectChanged(ObjectChangeEventArgs args)
        {
            // For a property marked DoNotTrackChanges, only PropertyChanged is raised and the base
            // call is skipped, so XPO's object change notification and IEntity.Changed listeners
            // never see that property. Every other reason or property goes to the base.
            if (args.Reason == ObjectChangeReason.PropertyChanged)
            {
                var propInfo = this.GetType().GetProperty(args.PropertyName);
                var doNotTrackChangesAttribute = propInfo?.GetCustomAttribute<DoNotTrackChangesAttribute>(true);
                if (doNotTrackChangesAttribute != null)
                {
                    base.RaisePropertyChangedEvent(args.PropertyName);
                    _logger.Trace("{0} TriggerObjectChanged -> DoNotTrackChangesAttribute PropertyName: '{1}' PropertyChanged Event raised", this.GetObjectDescriptor(), args.PropertyName);
                    return;
                }
            }

            base.TriggerObjectChanged(args);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChangedEvent(propertyName);
        }

        public virtual void ValidateLegacy()
        {
            // Validate(false) returns the error text; any non-empty text is passed with this
            // entity to ExceptionFactory.ThrowIfEntity.
            string errors = this.Validate(false);
            ExceptionFactory.ThrowIfEntity(this, !string.IsNullOrEmpty(errors), errors);
        }

        protected virtual void OnSessionDisposed()
        {
            // Clears only the read-only flags and the alternative values; validation errors,
            // cached rules and after-delete actions stay.
            readOnlyProperties.Clear();
            alternativePropertyValues.Clear();
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
        {
            return this.GetErrors(propertyName);
        }
        bool INotifyDataErrorInfo.HasErrors
        {
            // True only when some property has at least one error; keys with empty lists do not
            // count.
            get { return validationErrors.Where(kvp => kvp.Value.Any()).Any(); }
        }
        void IXPNotifyDataErrorInfo.RaisePropertyErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        ConcurrentDictionary<string, List<ValidationErrorInfo>> IXPNotifyDataErrorInfo.GetValidationErrors()
        {
            return validationErrors;
        }
        /// <summary>
        /// Override this to register actions with AddOnDeletedAction; it is called while the action
        /// list is being built.
        /// </summary>
        protected virtual void OnBuildOnDeletedActions() { }

        string ISupportObjectDescriptor.GetObjectDescriptor()
        {
            // Produces text such as 'Session' - 'My.Namespace.Order' - 'abc' - IsModified:
            // 'False', with IsModified read through its session-aware getter.
            return $"'{Session}' - '{GetType()}' - '{((IEntity) this).Identity}' - IsModified: '{IsModified}'";
        }
        string ISupportObjectDescriptor.GetTypeDescriptor()
        {
            return GetType().ToString();
        }
        string ISupportIdDescriptor.GetIdDescriptor()
        {
            return ((IEntity) this).Identity;
        }
        string ISupportSessionDescriptor.GetSessionDescriptor()
        {
            return Session.ToString();
        }

        protected void ResetOnDeletedActions()
        {
            _ondeletedActions = null;
        }
        private IList<IOnDeletedAction> BuildOnDeletedActions()
        {
            // The list is assigned before the hook runs, because AddOnDeletedAction appends to
            // this field and needs it to exist.
            if (_ondeletedActions == null)
            {
                _ondeletedActions = new List<IOnDeletedAction>();
                OnBuildOnDeletedActions();
            }
            return _ondeletedActions;
        }

        public ExecutionContext ExecutionContext
        {
            get { return ExecutionContext.NotDefined; }
        }

        /// <summary>
        /// Drops the cached rules; the next IsValid or GetValidationErrors call rebuilds them from
        /// the hooks.
        /// </summary>
        protected void ResetValidationRules()
        {
            _validationRules = null;
        }
        protected virtual void OnBuildValidationRules() { }
        private ConcurrentDictionary<string, IList<IValidationRule>> BuildValidationRules()
        {
            // The dictionary is assigned before the hooks run; subclass rules come from
            // OnBuildValidationRules, and the fixed rules are added after them.
            if (_validationRules == null)
            {
                _validationRules = new ConcurrentDictionary<string, IList<IValidationRule>>();
                OnBuildValidationRules();
                AddFixValidationRules();
            }

            return _validationRules;
        }
        public bool IsValid(string propertyName = "")
        {
            this.BuildValidationRules();
            return this.IsValidProperty(propertyName);
        }
        public IEnumerable<string> GetValidationErrors(string propertyName = "")
        {
            this.BuildValidationRules();
            return this.GetPropertyValidationErrors(propertyName);
        }
        private ConcurrentDictionary<string, IList<IValidationRule>> _validationRules;

        /// <summary>
        /// Precondition: the action list must exist. That holds inside OnBuildOnDeletedActions or
        /// after a build. Before a build, or after ResetOnDeletedActions, the field is null and Add
        /// throws.
        /// </summary>
        protected void AddOnDeletedAction<T>(T input, Action<T> action) where T : class
        {
            _ondeletedActions.Add(new OnDeletedAction<T>(input, action));
        }

        /// <summary>
        /// Runs after XPO's own deletion step, in the order the actions were added. If the list was
        /// never built, nothing runs, and an action that throws stops the ones after it.
        /// </summary>
        protected override void OnDeleted()
        {
            base.OnDeleted();
            if (_ondeletedActions != null)
            {
                foreach (var action in _ondeletedActions)
                {
                    action.Execute();
                    _logger.Debug("OnDeleted -> Entity: '{0}' - '{1}',  Input: '{2}', executed", ((IEntity)this).Identity, GetType(), action.Input);
                }
            }
        }
        private IList<IOnDeletedAction> _ondeletedActions;


        protected virtual void OnBuildDeletionRules() { }
        protected void ResetDeletionRules()
        {
            _deletionRules = null;
        }
        private IList<IDeletionRule> BuildDeletionRules()
        {
            // Same lazy scheme as the validation rules: the list first, then the subclass hook,
            // then the fixed rules.
            if (_deletionRules == null)
            {
                _deletionRules = new List<IDeletionRule>();
                OnBuildDeletionRules();
                AddFixDeletionRules();
            }

            return _deletionRules;
        }
        public void CheckDeletionRules()
        {
            this.BuildDeletionRules();
            this.CheckObjectDeletionRules();
        }
        public bool CanBeDeleted()
        {
            this.BuildDeletionRules();
            return this.CanObjectBeDeleted();
        }
        public IEnumerable<string> GetDeletionRulesViolations()
        {
            this.BuildDeletionRules();
            return this.GetObjectDeletionRulesViolations();
        }
        private IList<IDeletionRule> _deletionRules;

        /// <summary>
        /// Both internal accessors go through the builders, so code that reads rules through these
        /// interfaces always gets a built set.
        /// </summary>
        ConcurrentDictionary<string, IList<IValidationRule>> ISupportValidationInternal.GetValidationRules()
        {
            return BuildValidationRules();
        }

        IList<IDeletionRule> ISupportDeletionRulesInternal.GetDeletionRules()
        {
            return BuildDeletionRules();
        }

        #region ISupportIsReadOnly    
        /// <summary>
        /// No entity at this level is read-only as a whole; per-property state lives in
        /// readOnlyProperties.
        /// </summary>
        bool ISupportIsReadOnly.IsReadOnly()
        {
            return false;
        }
        #endregion ISupportIsReadOnly

        #region ISupportRuleViolationObjectDescription
        protected virtual string GetRuleViolationObjectDescription()
        {
            return string.Empty;
        }

        string ISupportRuleViolationObjectDescription.GetRuleViolationObjectDescription()
        {
            return GetRuleViolationObjectDescription();
        }
        #endregion

        #region "fix implementations"
        /// <summary>
        /// Called after OnBuildDeletionRules and adds no rule; AddFixValidationRules below likewise
        /// adds none after OnBuildValidationRules.
        /// </summary>
        private void AddFixDeletionRules()
        {
        }

        private void AddFixValidationRules()
        {
        }
        #endregion
    }
}
