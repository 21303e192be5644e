/*
 * A unit of work that keeps two identity-keyed registries beside XPO's own: entities created
 * through CreateEntity that are not yet saved, and non-persistent entities handed in explicitly.
 * Units built on a data layer register with CurrentDatabase together with a description of their
 * caller. Disposing drops changes, clears both registries, drops the identity map, calls
 * RemoveUnitOfWork and then marks the unit disposed.
 */
namespace sytevel.Common.Core.Xpo
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using Enumerations;
	using DevExpress.Xpo;
	using NLog;

	public class XPUnitOfWork : UnitOfWork
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private readonly ConcurrentDictionary<string, IEntity> _unsavedEntities = new ConcurrentDictionary<string, IEntity>();
		private ConcurrentDictionary<object, IEntity> _nonPersistentEntities;

		/// <summary>
		/// The caller member, file and line parameters are filled in from the calling site, so
		/// callers normally pass only the layer.
		/// </summary>
		public XPUnitOfWork(
			IDataLayer layer,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0,
			params IDisposable[] disposeOnDisconnect)
			: base(layer, disposeOnDisconnect)
		{
			_logger.Trace(
				"created XPUnitOfWork: '{0}' - '{1}'",
				this,
				layer);

			// This string records the unit, its layer, and the member, file and line that created
			// it; CurrentDatabase keeps it with the unit.
			var caller = string.Format(
				"{0}, {1}, {2}, {3}, {4}",
				this,
				layer,
				memberName,
				sourceFilePath,
				sourceLineNumber);
			CurrentDatabase.AddUnitOfWork(this, caller);
		}

		/// <summary>
		/// Units on an object layer are given no caller information and are not registered with
		/// CurrentDatabase.
		/// </summary>
		public XPUnitOfWork(
			IObjectLayer layer,
			params IDisposable[] disposeOnDisconnect)
			: base(layer, disposeOnDisconnect)
		{
			_logger.Trace(
				"created XPUnitOfWork: '{0}' - '{1}'",
				this,
				layer);
		}

		public bool IsDisposed { get; private set; }

		public override bool Equals(object obj)
		{
			// Equality is by reference, matching the base hash used by GetHashCode.
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region NonPersistent Entities

		public void AddNonPersistentObject(IEntity entity)
		{
			// Entities whose class info is persistent are ignored; only non-persistent types go
			// into the registry.
			if (entity.Session.GetClassInfo(entity.GetType()).IsPersistent)
			{
				return;
			}

			if (this._nonPersistentEntities == null)
			{
				this._nonPersistentEntities = new ConcurrentDictionary<object, IEntity>();
				_logger.Trace("{0}: created ConcurrentDictionary for nonPersistentObjects", this);
			}

			IEntity resultFromDictionary;
			// On a duplicate identity the first entity registered stays, and the new one is not
			// stored.
			if (!this._nonPersistentEntities.TryGetValue(entity.Identity, out resultFromDictionary))
			{
				this._nonPersistentEntities.TryAdd(entity.Identity, entity);
				_logger.Trace("{0}: added Object '{1}' nonPersistentObjects", this, entity.ToString(StringFormat.ObjectTypeAndIdentity));
			}
		}

		public IEntity GetNonPersistentObjectByKey(object id)
		{
			// A null key or an empty string returns null before the dictionary is read.
			if (id == null || id.GetType() == typeof(string) && string.IsNullOrEmpty((string)id))
			{
				return null;
			}

			// The dictionary is created lazily, so a lookup before any add still works and simply
			// finds nothing.
			if (this._nonPersistentEntities == null)
			{
				this._nonPersistentEntities = new ConcurrentDictionary<object, IEntity>();
				_logger.Trace("{0}: created ConcurrentDictionary for nonPersistentObjects", this);
			}

			IEntity resultFromDictionary;
			if (this._nonPersistentEntities.TryGetValue(id, out resultFromDictionary))
			{
				return resultFromDictionary;
			}

			return null;
		}

		#endregion NonPersistent Entities

		#region UnSaved Entities

		public virtual TEntity CreateEntity<TEntity>()
			where TEntity : class, IEntity
		{
			return (TEntity)this.CreateEntity(typeof(TEntity));
		}

		public virtual IEntity CreateEntity(Type entityType)
		{
			// The instance factory receives this unit as its argument. The new entity is
			// registered under its Identity right away, and a null Identity makes TryGetValue
			// throw ArgumentNullException.
			var newUnsavedEntity = (IEntity)sytevel.Common.DependencyInjection.InstanceFactory.CreateInstance(entityType, this);
			IEntity e;
			// If the identity is already registered, the new entity is still returned, but the
			// registry keeps the earlier one.
			if (!this._unsavedEntities.TryGetValue(newUnsavedEntity.Identity, out e))
			{
				this._unsavedEntities.TryAdd(newUnsavedEntity.Identity, newUnsavedEntity);
				_logger.Debug(
					"XPUnitOfWork: '{0}'-> added new Entity: '{1}' - '{2}'",
					this,
					newUnsavedEntity.Identity,
					newUnsavedEntity.GetType());
			}

			return newUnsavedEntity;
		}

		public bool ContainsEntity(string identity)
		{
			return this._unsavedEntities.ContainsKey(identity);
		}

		public IEntity GetUnsavedEntityByKey(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			IEntity resultFromDictionary;
			if (this._unsavedEntities.TryGetValue(id, out resultFromDictionary))
			{
				return resultFromDictionary;
			}

			return null;
		}

		public IQueryable<TEntity> QueryUnsavedEntities<TEntity>()
		{
			// OfType filters the unsaved entities down to TEntity, and the returned queryable runs
			// in memory over them rather than against the database.
			var unsavedEntities = this._unsavedEntities.Values.OfType<TEntity>();
			return unsavedEntities.AsQueryable();
		}

		#endregion UnSaved Entities

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Pending changes are dropped first, so nothing is committed when the unit is
				// disposed.
				this.DropChanges();

				if (this._nonPersistentEntities != null)
				{
					this._nonPersistentEntities.Clear();
				}

				this._unsavedEntities?.Clear();
				_logger.Trace("disposing UnitOfWork: '{0}'", this);
				this.DropIdentityMap();
				CurrentDatabase.RemoveUnitOfWork(this);
			}

			base.Dispose(disposing);
			// IsDisposed turns true only after the base dispose has returned.
			IsDisposed = true;
		}
	}
}
