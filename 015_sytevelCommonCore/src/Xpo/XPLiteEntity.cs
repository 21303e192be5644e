namespace sytevel.Common.Core.Xpo
{
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;
	using System.Xml.Serialization;
	using sytevel.Common.Attributes;
	using Enumerations;
	using DataAnnotations.MetadataBuilders;
	using DevExpress.Xpo;
	using NLog;
	using Validation;
	using Extensions;
	using sytevel.Common.Data.Abstractions;

	/// <summary>
	/// Base for stored records: validates on construction and on every property change, keeps
	/// per-property alternative values, and lets properties marked DoNotTrackChanges raise change
	/// notification without being treated as modified.
	/// </summary>
	[NonPersistent]
	public abstract class XPLiteEntity : XPLiteObject, IEntity, IXPSessionProvider, IXPNotifyDataErrorInfo, INotifyDataErrorInfo, ISupportObjectDescriptor, ISupportIdDescriptor, ISupportSessionDescriptor, ISupportEntityServer
	{
		/// <summary>The logger.</summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>A value indicating whether is new object.</summary>
		private bool isNewObject;

		/// <summary>Builds the metadata.</summary>
		/// <param name="builder">The builder.</param>
		public static void BuildMetadata(XPMetadataBuilder<XPLiteEntity> builder) { }

		/// <summary>A Dictionary&lt;string,bool&gt; of read only properties.</summary>
		private ConcurrentDictionary<string, bool> readOnlyProperties = new ConcurrentDictionary<string, bool>();

		/// <summary>A value indicating whether is new tpbcl entity.</summary>
		private bool _isNewTZalraviaEntity;

		[DoNotTrackChanges]
		[NonPersistent]
		public bool IsNewTZalraviaEntity
		{
			get
			{
				return this._isNewTZalraviaEntity;
			}
			set
			{
				this.SetPropertyValue(nameof(this.IsNewTZalraviaEntity), ref this._isNewTZalraviaEntity, value);
			}
		}

		/// <summary>
		/// Prueft, ob die Property als readonly markiert ist.
		/// </summary>
		public bool IsPropertyReadOnly(string propertyName)
		{
			// Unknown names count as not read-only; nothing shown here ever fills the dictionary,
			// so this returns false until something else writes to it.
			bool isReadOnly = false;
			bool wert = false;
			if (this.readOnlyProperties.TryGetValue(propertyName, out wert))
			{
				isReadOnly = wert;
			}

			return isReadOnly;
		}

		/// <summary>Query if this object can be deleted.</summary>
		/// <returns>true if it succeeds, false if it fails.</returns>
		public bool CanBeDeleted()
		{
			// The result is cached until the object is loaded or saved again. In an object service
			// the check runs locally without throwing; in a service client it is asked of the
			// server by type name and identity.
			if (!this.canBeDeleted.HasValue && this.Session.IsObjectService())
			{
				this.canBeDeleted = this.QueryDelete(throwOnException: false);
			}
			else if (!this.canBeDeleted.HasValue && this.Session.IsObjectServiceClient())
			{
				this.canBeDeleted = (bool)this.Session.GetChannel<Service.Contract.ICachedObjectService>().ExecuteAtServer(
					this.GetType().FullName,
					this.GetIdentity(),
					"CanBeDeleted",
					null,
					false);
			}
			else if (!this.canBeDeleted.HasValue)
			{
				this.canBeDeleted = this.QueryDelete(throwOnException: false);
			}

			// Any other session runs the check locally without throwing.
			return this.canBeDeleted.Value;
		}

		/// <summary>A value indicating whether is modified.</summary>
		private bool isModified;

		/// <summary>The canBeDeleted.</summary>
		private bool? canBeDeleted = null;

		/// <summary>Gets or sets a value indicating whether is new object.</summary>
		/// <value>true if is new object, false if not.</value>
		[NonPersistent]
		public bool IsNewObject
		{
			get
			{
				return this.isNewObject;
			}

			private set
			{
				this.SetPropertyValue(nameof(this.IsNewObject), ref this.isNewObject, value);
			}
		}

		/// <summary>Gets or sets a value indicating whether is modified.</summary>
		/// <value>true if is modified, false if not.</value>
		[NonPersistent]
		public bool IsModified
		{
			get
			{
				// Also true while the session still holds the object for saving or deleting, even
				// when the flag is false.
				return this.isModified || this.Session.IsObjectToSave(this) || this.Session.IsObjectToDelete(this);
			}

			set
			{
				this.SetPropertyValue(nameof(this.IsModified), ref this.isModified, value);
			}
		}

		#region Alternative Values

		public event EventHandler<AlternativeValuesChangedEventArgs> AlternativeValuesChanged;

		/// <summary>A Dictionary&lt;string,List&lt;object&gt;&gt; of alternative property values.</summary>
		private ConcurrentDictionary<string, List<object>> alternativePropertyValues =
			new ConcurrentDictionary<string, List<object>>();

		/// <summary>Adds an alternative property value.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="value">      The value.</param>
		protected void AddAlternativePropertyValue(string propertyName, object value)
		{
			// Null values and empty strings are ignored. Any other value, including an empty
			// collection or zero, is stored.
			if (value != null && value.GetType() == typeof(string) && !string.IsNullOrEmpty((string)value)
				|| value != null && value.GetType() != typeof(string))
			{
				List<object> alternativeValues = null;
				if (this.alternativePropertyValues.TryGetValue(propertyName, out alternativeValues) == true)
				{
					// Duplicates are skipped, but the changed event still fires for them.
					if (!alternativeValues.Contains(value))
					{
						alternativeValues.Add(value);
					}
				}
				else
				{
					alternativeValues = new List<object>();
					alternativeValues.Add(value);
					// The list inside the dictionary is a plain List, so concurrent adds to the
					// same property are not synchronised by the dictionary.
					this.alternativePropertyValues.TryAdd(propertyName, alternativeValues);
				}

				this.AlternativeValuesChanged?.Invoke(this, new AlternativeValuesChangedEventArgs(propertyName));
			}
		}

		/// <summary>Removes the alternative property value described by propertyName and value.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="value">      The value.</param>
		protected void RemoveAlternativePropertyValue(string propertyName, object value)
		{
			List<object> alternativeValues = null;
			if (this.alternativePropertyValues.TryGetValue(propertyName, out alternativeValues) == true)
			{
				// The event fires only when something was actually removed.
				if (alternativeValues.Contains(value))
				{
					alternativeValues.Remove(value);
					this.AlternativeValuesChanged?.Invoke(this, new AlternativeValuesChangedEventArgs(propertyName));
				}
			}
		}

		/// <summary>Clears the alternative property values.</summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void ClearAlternativePropertyValues(string propertyName)
		{
			List<object> alternativeValues = null;
			if (this.alternativePropertyValues.TryGetValue(propertyName, out alternativeValues) == true)
			{
				alternativeValues.Clear();
				// Fires even when the list was already empty, as long as the property has an
				// entry.
				this.AlternativeValuesChanged?.Invoke(this, new AlternativeValuesChangedEventArgs(propertyName));
			}
		}

		/// <summary>Gets alternative property values.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>The alternative property values.</returns>
		public List<object> GetAlternativePropertyValues(string propertyName)
		{
			List<object> alternativeValues = null;
			this.alternativePropertyValues.TryGetValue(propertyName, out alternativeValues);
			// Returns null for a property that never had a value, and the live list otherwise, so
			// callers' changes affect the entity.
			return alternativeValues;
		}

		#endregion Alternative Values

		/// <summary>Initializes a new instance of the <see cref="XPLiteEntity" /> class.</summary>
		/// <param name="session">          attaches this component to the Session class instance specified by the XPLiteObject.Session property.</param>
		public XPLiteEntity(Session session)
			: base(session)
		{
			// Runs before any derived constructor body, so overridden validation must cope with
			// fields that are not set yet.
			this.Validate(raisePropertyErrorsChanged: true);
		}

		/// <summary>Gets the identity.</summary>
		/// <value>The identity.</value>
		string IEntity.Identity
		{
			get
			{
				return this.GetIdentity();
			}
		}

		/// <summary>Gets the display caption.</summary>
		/// <value>The display caption.</value>
		[XmlIgnore]
		[NonPersistent]
		public string DisplayCaption
		{
			get
			{
				return this.GetCaption();
			}
		}

		/// <summary>Gets the caption.</summary>
		/// <value>The caption.</value>
		protected virtual string GetCaption()
		{
			return this.ToString(StringFormat.ObjectTypeAndIdentity);
		}

		/// <summary>Gets the display image source string.</summary>
		/// <value>The display image source string.</value>
		[XmlIgnore]
		[NonPersistent]
		public string DisplayImageSourceString
		{
			get
			{
				return this.GetImageSourceString();
			}
		}

		/// <summary>Gets the image source string.</summary>
		/// <returns>The image source string.</returns>
		protected virtual string GetImageSourceString()
		{
			return string.Empty;
		}

		/// <summary>The validation errors.</summary>
		#region Validation

		private ConcurrentDictionary<string, List<ValidationErrorInfo>> validationErrors =
			new ConcurrentDictionary<string, List<ValidationErrorInfo>>();

		/// <summary>Validates this object.</summary>
		public virtual void Validate()
		{
			string validationResults = this.Validate(raisePropertyErrorsChanged: true);
			// Any non-empty validation text aborts with an exception; this is what blocks saving.
			ExceptionFactory.ThrowIfEntity(this, !string.IsNullOrEmpty(validationResults), validationResults);
		}

		/// <summary>Raises the saving event.</summary>
		protected override void OnSaving()
		{
			// Deleted objects are saved without validation, so invalid records can still be
			// removed.
			if (!this.IsDeleted)
			{
				this.Validate();
			}

			base.OnSaving();
		}

		#endregion Validation

		#region Delete

		/// <summary>Raises the loaded object event.</summary>
		protected override void OnLoaded()
		{
			// Cleared on load and save so the next CanBeDeleted call queries again against current
			// state.
			this.canBeDeleted = null;
			base.OnLoaded();
		}

		/// <summary>Raises the saved object event.</summary>
		protected override void OnSaved()
		{
			this.canBeDeleted = null;
			base.OnSaved();
		}

		/// <summary>Raises the deleting object event.</summary>
		protected override void OnDeleting()
		{
			// If QueryDelete returns false without throwing, base.OnDeleting is skipped but no
			// error is raised.
			if (this.QueryDelete(throwOnException: true))
			{
				base.OnDeleting();
			}
		}

		/// <summary>Query delete.</summary>
		/// <param name="throwOnException">the throw on exception.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		protected virtual bool QueryDelete(bool throwOnException)
		{
			return true;
		}

		#endregion Delete

		#region Public

		/// <summary>Returns a <see cref="T:System.String" /> that represents this instance.</summary>
		/// <returns>A <see cref="T:System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			return this.ToString(StringFormat.DisplayCaption);
		}

		/// <summary>Override ToString.</summary>
		/// <param name="stringFormat">the string format.</param>
		/// <returns>A string that represents the current object.</returns>
		public string ToString(StringFormat stringFormat)
		{
			// Falls back in turn to type plus identity and then the base ToString when the caption
			// or identity is empty. A derived GetCaption must not call ToString(DisplayCaption),
			// or the two will recurse forever.
			if (stringFormat == StringFormat.DisplayCaption && !string.IsNullOrEmpty(this.DisplayCaption))
			{
				return this.DisplayCaption;
			}
			else if (stringFormat == StringFormat.ObjectTypeAndIdentity && !string.IsNullOrEmpty(this.GetIdentity()))
			{
				return string.Format("{0} ({1})", this.GetType().Name, this.GetIdentity());
			}

			return base.ToString();
		}

		/// <summary>Gets the identity.</summary>
		/// <returns>The identity.</returns>
		protected virtual string GetIdentity()
		{
			return string.Empty;
		}

		/// <summary>Determines whether the specified object is equal to the current object.</summary>
		/// <param name="obj">the object.</param>
		/// <returns>true if the specified object is equal to the current object, false if not.</returns>
		public override bool Equals(object obj)
		{
			// Entities of the same type with a non-empty identity are equal when their identities
			// match; otherwise reference equality applies.
			if (!string.IsNullOrEmpty(((IEntity)this).Identity) && obj != null && obj.GetType() == this.GetType())
			{
				return ((IEntity)this).Identity == ((IEntity)obj).Identity;
			}

			return base.Equals(obj);
		}

		/// <summary>Returns a hash code for this instance.</summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
		public override int GetHashCode()
		{
			if (!string.IsNullOrEmpty(((IEntity)this).Identity))
			{
				// Entities without an identity use the reference-based hash below.
				return ((IEntity)this).Identity.GetHashCode();
			}
			else
			{
				return base.GetHashCode();
			}
		}

		#endregion Public

		/// <summary>Raises the changed event.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="oldValue">    The old value.</param>
		/// <param name="newValue">    The new value.</param>
		protected sealed override void OnChanged(string propertyName, object oldValue, object newValue)
		{
			// Changes made while loading are passed over entirely: no hooks, no validation and no
			// base notification.
			if (this.IsLoading)
			{
				return;
			}

			this.OnPropertyChanged(propertyName, oldValue, newValue);
			this.InvokeOnChanged(propertyName, oldValue, newValue);
			// Validation follows the hooks so it sees any values they change. Errors-changed
			// events are suppressed on this path.
			this.Validate(propertyName, raisePropertyErrorsChanged: false, includeValidationGroup: true);

			base.OnChanged(propertyName, oldValue, newValue);
		}

		/// <summary>Invokes on changed.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="oldValue">    The old value.</param>
		/// <param name="newValue">    The new value.</param>
		private void InvokeOnChanged(string propertyName, object oldValue, object newValue)
		{
			// The name convention is On<Property>Changed with either (old, new) or no parameters;
			// other signatures are silently ignored. More than one overload with that name makes
			// GetMethod throw AmbiguousMatchException.
			var methodInfo = this.GetType().GetMethod(
				string.Format("On{0}Changed", propertyName),
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (methodInfo != null && methodInfo.GetParameters().Count() == 2)
			{
				methodInfo.Invoke(this, new object[] { oldValue, newValue });
			}
			else if (methodInfo != null && methodInfo.GetParameters().Count() == 0)
			{
				methodInfo.Invoke(this, null);
			}
		}

		/// <summary>Raises the property changed event.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="oldValue">    The old value.</param>
		/// <param name="newValue">    The new value.</param>
		protected virtual void OnPropertyChanged(string propertyName, object oldValue, object newValue)
		{
		}

		/// <summary>Executes the object changed action.</summary>
		/// <param name="args">the event data.</param>
		protected sealed override void TriggerObjectChanged(ObjectChangeEventArgs args)
		{
			// DoNotTrackChanges properties raise only PropertyChanged and skip the base change
			// tracking, so they do not mark the object dirty.
			if (args.Reason == ObjectChangeReason.PropertyChanged)
			{
				var property = this.GetType().GetProperty(args.PropertyName);
				var doNotTrack = property?.GetCustomAttribute<DoNotTrackChangesAttribute>(true);
				if (doNotTrack != null)
				{
					this.RaisePropertyChangedEvent(args.PropertyName);
					_logger.Trace(
						"{0} TriggerObjectChanged -> DoNotTrackChangesAttribute PropertyName: '{1}' PropertyChanged Event raised",
						this.GetObjectDescriptor(),
						args.PropertyName);
					return;
				}
			}

			base.TriggerObjectChanged(args);
		}

		#region IEntity

		/// <inheritdoc />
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

		#endregion IEntity

		#region INotifyDataErrorInfo

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
		{
			return this.GetErrors(propertyName);
		}

		bool INotifyDataErrorInfo.HasErrors
		{
			get
			{
				// True when any property has at least one error; properties with empty lists do
				// not count.
				return this.validationErrors.Where(kvp => kvp.Value.Any()).Any();
			}
		}
		#endregion INotifyDataErrorInfo

		#region XPClientEntityObject

		void IXPNotifyDataErrorInfo.RaisePropertyErrorsChanged(string propertyName)
		{
			this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}

		ConcurrentDictionary<string, List<ValidationErrorInfo>> IXPNotifyDataErrorInfo.GetValidationErrors()
		{
			return this.validationErrors;
		}

		#endregion XPClientEntityObject

		#region ISupportObjectDescriptor

		string ISupportObjectDescriptor.GetObjectDescriptor()
		{
			return string.Format(
				"'{0}' - '{1}' - '{2}'",
				this.Session,
				this.GetType(),
				((IEntity)this).Identity);
		}

		#endregion ISupportObjectDescriptor

		#region ISupportIdDescriptor

		string ISupportObjectDescriptor.GetTypeDescriptor()
		{
			return this.GetType().ToString();
		}

		string ISupportIdDescriptor.GetIdDescriptor()
		{
			return ((IEntity)this).Identity;
		}

		#endregion ISupportIdDescriptor

		#region ISupportSessionDescriptor

		string ISupportSessionDescriptor.GetSessionDescriptor()
		{
			return this.Session.ToString();
		}

		#endregion ISupportSessionDescriptor
	}
}
