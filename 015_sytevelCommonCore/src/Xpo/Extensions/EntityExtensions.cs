using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;
using Microsoft.Extensions.Logging;
using NLog;
using sytevel.Common.Attributes;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.Native;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Reflection;

namespace sytevel.Common.Core.Xpo.Extensions
{
	/// <summary>
	/// Methods to handle XPO entities. 
	/// </summary>
	public static class EntityExtensions
	{
		#region Vars

		/// <summary>
		/// NLog logger, unlike the Microsoft logging used by the options service.
		/// </summary>
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		#endregion

		#region Classes

		/// <summary>
		/// Enthält die benötigten Einstellungen und Objekte zum Clonen von Entitäten.
		/// </summary>
		private sealed class CloneHelper
		{
			/// <summary>
			/// Maps each source object to its clone so shared and circular references clone to one
			/// object and recursion ends.
			/// </summary>
			private readonly Dictionary<object, object> clonedObjects;
			private readonly Session targetSession;

			/// <summary>
			/// Initialisiert einen CloneHelper Objekt.
			/// </summary>
			/// <param name="targetSession">Session die für das Klonen der Entitäten verwendet werden soll.</param>
			public CloneHelper( Session targetSession )
			{
				clonedObjects = new Dictionary<object, object>();
				this.targetSession = targetSession;
			}

			/// <summary>
			/// Erzeugt einen Klon der angegebenen Entität in der Session des CloneHelper Objektes.
			/// </summary>
			/// <typeparam name="T">Typ der zu klonenden Entität.</typeparam>
			/// <param name="source">Zu klonende Entität.</param>
			/// <returns>Erzeugte klone Entität.</returns>
			public T Clone<T>( T source )
			{
				// Without synchronize and cloneKey every reference is cloned anew and keys are
				// left to the target session.
				return Clone( source, false, false );
			}

			/// <summary>
			/// Erzeugt einen Klon der angegebenen Entität in der Session des CloneHelper Objektes.
			/// </summary>
			/// <typeparam name="T">Typ der zu klonenden Entität.</typeparam>
			/// <param name="source">Zu klonende Entität.</param>
			/// <param name="synchronize">Gibt an, ob der Klon in die aktuelle Session synchronisiert vorhandene Entitäten verwendet.</param>
			/// <param name="cloneKey">Gibt an, ob der Schlüsselwert der Entität kopiert werden soll.<br/>Default: False</param>
			/// <returns>Erzeugte klone Entität.</returns>
			public T Clone<T>( T source, bool synchronize, bool cloneKey )
			{
				return ( T ) Clone( ( object ) source, synchronize, cloneKey );
			}

			private object Clone( object source )
			{
				return Clone( source, false, false );
			}

			private object Clone( object source, bool synchronize, bool cloneKey )
			{
				if ( source == null ) return null;

				// Class info comes from the target session, so the clone's type must be known
				// there.
				XPClassInfo classInfo = targetSession.GetClassInfo( source.GetType() );
				object rls = classInfo.CreateNewObject( targetSession );
				// Registered before its members are copied, so a back reference to the source
				// resolves to this clone instead of recursing; cloning the same source twice with
				// one helper throws on Add.
				clonedObjects.Add( source, rls );

				// Persistent values first, then associated collections, then non-persistent
				// members flagged NonPersistent.
				foreach ( XPMemberInfo mi in classInfo.PersistentProperties )
					CloneProperty( mi, source, rls, synchronize, cloneKey );

				foreach ( XPMemberInfo col in classInfo.CollectionProperties )
					CloneCollection( col, source, rls, synchronize, cloneKey );

				foreach ( XPMemberInfo mi1 in classInfo.Members )
					if ( mi1.HasAttribute( typeof( NonPersistentAttribute ) ) )
						CloneProperty( mi1, source, rls, synchronize, cloneKey );

				return rls;
			}

			private void CloneProperty( XPMemberInfo memberInfo, object source, object target, bool synchronize, bool cloneKey )
			{
				// Service fields, attributes marked IgnoreClone and, unless cloneKey is set, key
				// members keep the new object's own values.
				if ( memberInfo is ServiceField || ( memberInfo.IsKey && !cloneKey ) ||
					 memberInfo.HasAttribute( typeof( IgnoreCloneAttribute ) ) ) return;

				object value = null;
				// References are cloned or looked up rather than copied, because a source-session
				// object cannot be assigned in the target session.
				if ( memberInfo.ReferenceType != null )
				{
					object innerSource = memberInfo.GetValue( source );
					if ( innerSource != null )
						value = CloneValue( innerSource, synchronize, false, cloneKey );
				}
				else
					value = memberInfo.GetValue( source );

				memberInfo.SetValue( target, value );
			}

			private void CloneCollection( XPMemberInfo memberInfo, object source, object target, bool synchronize,
										 bool cloneKey )
			{
				// Only association collections are copied, and of those only many-to-many or
				// aggregated ones.
				if ( !memberInfo.IsAssociation )
					return;
				if ( memberInfo.IsManyToMany || memberInfo.IsAggregated )
				{
					XPBaseCollection target2 = ( XPBaseCollection ) memberInfo.GetValue( target );
					foreach ( IXPSimpleObject collValue in ( XPBaseCollection ) memberInfo.GetValue( source ) )
						target2.BaseAdd( CloneValue( collValue, synchronize, !memberInfo.IsManyToMany, cloneKey ) );
				}
			}

			private object CloneValue( object propertyValue, bool synchronize, bool cloneAlways, bool cloneKey )
			{
				if ( clonedObjects.ContainsKey( propertyValue ) )
				{
					return clonedObjects[ propertyValue ];
				}
				object obtainedValue = null;
				// The target session is searched only when synchronizing, not forced to clone and
				// keys are not copied; with copied keys each reference is cloned.
				if ( synchronize && !cloneAlways && !cloneKey )
				{
					obtainedValue = targetSession.GetObjectByKey( targetSession.GetClassInfo( propertyValue ),
																  targetSession.GetKeyValue( propertyValue ) );
				}
				// If no object with that key exists in the target session, a clone is created
				// instead.
				if ( obtainedValue == null )
				{
					obtainedValue = Clone( propertyValue, synchronize, cloneKey );
				}
				return obtainedValue;
			}
		}

		#endregion

		#region Mehods

		/// <summary>
		/// Erzeugt einen Klon der angegebenen Entität in der übergebenen Session. Die Session die der Parameter
		/// <paramref name="sourceEntity"/> enthält, bleibt davon unberührt.
		/// </summary>
		/// <remarks>
		/// Die Methode erfordert keine gültige Session im Entititäs Objekt, auch wenn diese
		/// einer geclonten Session entspricht.
		/// </remarks>
		/// <typeparam name="TEntity">Typ der zu klonenden Entität.</typeparam>
		/// <param name="sourceEntity">Zu klonende Entität.</param>
		/// <param name="targetSession">Session die für das Klonen der Entitäten verwendet werden soll.</param>
		/// <param name="synchronize">Gibt an, ob der Klon in die aktuelle Session synchronisiert vorhandene Entitäten verwendet.</param>
		/// <param name="cloneKey">Gibt an, ob der Schlüsselwert der Entität kopiert werden soll.<br/>Default: False</param>
		/// <returns>Erzeugte klone Entität.</returns>
		public static TEntity Clone<TEntity>( this TEntity sourceEntity, Session targetSession, bool synchronize = false,
											 bool cloneKey = false ) where TEntity : class, IEntity
		{
			// A fresh helper per call, so its clone map covers only this object graph.
			CloneHelper helper = new CloneHelper( targetSession );
			return helper.Clone( sourceEntity, synchronize, cloneKey );
		}

		/// <summary>
		/// Erzeugt eine Auflistung vom Typ der Entität in der Session der diese Entität enthält.
		/// </summary>
		/// <param name="entity">Entität die den Typ für die Auflistung liefert.</param>
		/// <returns>Erzeugte Auflistung.</returns>
		public static XPCollection GetCollection( this IEntity entity )
		{
			// The collection uses the entity's session and type; the false argument is passed to
			// XPCollection as given.
			return new XPCollection( entity.Session, entity.GetType(), false );
		}

		/// <summary>
		/// Liefert eine Auflistung von Eigenschaften die mit dem Attribut <see cref="DBFullTextSearchIndexAttribute"/>
		/// deklariert wurden.
		/// </summary>
		/// <param name="entity">Entität die Eigenschaften beinhaltet.</param>
		/// <returns>Auflistung von Eigenschaften.</returns>
		public static List<XPMemberInfo> GetFullTextSearchProperties( this IEntity entity )
		{
			// Only public members carrying DBFullTextSearchIndexAttribute are returned.
			return entity.Session.GetClassInfo( entity.GetType() ).Members.Where( m =>
						 m.HasAttribute( typeof( DBFullTextSearchIndexAttribute ) ) && m.IsPublic ).ToList();
		}

		/// <summary>
		/// Liefert einen Fehlerstring der festlegt warum die mit <paramref name="propertyName"/> angegebene
		/// Eigenschaft gültigt.
		/// </summary>
		/// <param name="entity">Entität die die ungültige Eigenschaft enthält.</param>
		/// <param name="propertyName">Name der Eigenschaft die untersucht werden soll.</param>
		/// <returns>Enthält einen Fehlerstring wenn die Eigenschaft ungültig ist.</returns>
		public static string GetRequiredMessage( this IEntity entity, string propertyName )
		{
			// A null entity gives null; an unknown propertyName gives a null PropertyInfo passed
			// on to the overload.
			if ( entity == null )
				return null;

			PropertyInfo prop = entity.GetType().GetProperty( propertyName );

			return entity.GetRequiredMessage( prop );
		}

		/// <summary>
		/// Liefert einen Fehlerstring der festlegt warum die Eigenschaft mit dem Typ
		/// <see cref="PropertyInfo"/> aus der Klasse <see cref="IEntity"/> die ihrem Wert nach Null / Nothing ist.
		/// </summary>
		/// <param name="entity">Entität die die ungültige Eigenschaft enthält.</param>
		/// <param name="propertyInfo">Type der Eigenschaft die untersucht werden soll.</param>
		/// <returns>Enthält einen Fehlerstring wenn die Eigenschaft ungültig ist.</returns>
		public static string GetRequiredMessage( this IEntity entity, PropertyInfo propertyInfo )
		{
			string message = null;
			// Attributes come from MetadataHelper, not just from reflection on the property, so
			// externally and fluently declared rules count too.
			IEnumerable<Attribute> attributes = MetadataHelper.GetExternalAndFluentAPIAttributes( entity.GetType(), propertyInfo.Name );
			if ( attributes != null )
			{
				foreach ( Attribute attribute in attributes.OfType<XPRequiredAttribute>().ToList() )
				{
					// Messages of several attributes are joined by new lines; an empty result adds
					// no separator before the next.
					if ( !string.IsNullOrEmpty( message ) )
					{
						message += Environment.NewLine;
					}
					object value = propertyInfo.GetValue( entity );
					// With no XPRequiredAttribute found the method returns null.
					message += ( ( XPRequiredAttribute ) attribute ).GetValidationResult( value, propertyInfo.Name, entity );
				}
			}
			return message;
		}

		/// <summary>
		/// Liefert einen Fehlerstring der festlegt warum die mit <paramref name="propertyName"/> angegebene
		/// Eigenschaft gültigt.<br/>
		/// Hierbei werden auch alle anderen Validation Attribute überprüft.
		/// </summary>
		/// <param name="entity">Entität die die ungültige Eigenschaft enthält.</param>
		/// <param name="propertyName">Name der Eigenschaft die untersucht werden soll.</param>
		/// <returns>Enthält einen Fehlerstring wenn die Eigenschaft ungültig ist.</returns>
		public static string GetValidationMessage( this IEntity entity, string propertyName )
		{
			// Null entity returns null; an unknown name yields null PropertyInfo, which the
			// overload also maps to null.
			if ( entity == null )
			{
				return null;
			}
			PropertyInfo prop = entity.GetType().GetProperty( propertyName );
			return entity.GetValidationMessage( prop );
		}

		/// <summary>
		/// Liefert einen Fehlerstring der festlegt warum <paramref name="propertyInfo"/> gültigt.<br/>
		/// Hierbei werden auch alle anderen Validation Attribute überprüft.
		/// </summary>
		/// <param name="entity">Entität die die ungültige Eigenschaft enthält.</param>
		/// <param name="propertyInfo">Eigenschaft die untersucht werden soll.</param>
		/// <returns>Enthält einen Fehlerstring wenn die Eigenschaft ungültig ist.</returns>
		public static string GetValidationMessage( this IEntity entity, PropertyInfo propertyInfo )
		{
			// Guards the unknown-property case from the string overload; entity itself is not
			// checked here.
			if ( propertyInfo == null )
			{
				return null;
			}
			string message = null;
			IEnumerable<Attribute> attributes = MetadataHelper.GetExternalAndFluentAPIAttributes( entity.GetType(), propertyInfo.Name );
			if ( attributes != null )
			{
				// Every XPValidationAttribute is evaluated, not only required checks, each reading
				// the current property value.
				foreach ( Attribute attribute in attributes.OfType<XPValidationAttribute>().ToList() )
				{
					if ( !string.IsNullOrEmpty( message ) )
					{
						message += Environment.NewLine;
					}
					object value = propertyInfo.GetValue( entity );
					message += ( ( XPValidationAttribute ) attribute ).GetValidationResult( value, propertyInfo.Name, entity );
				}
			}
			return message;
		}

		public static string GetObjectDescriptor( this ISupportObjectDescriptor entity )
		{
			return entity.GetObjectDescriptor();
		}

		/// <summary>Erweiterung. True, wenn das IEntity Objekt nicht neu und nicht geändert ist.</summary>
		public static bool CanBeReloaded( this IEntity entity )
		{
			// Entities that are new either way or modified cannot be reloaded without losing
			// state.
			if ( entity.IsNewTZalraviaEntity || entity.IsNewObject || entity.IsModified )
			{
				return false;
			}
			return true;
		}

		/// <summary>Liefert die Entität die im eigenen Context über den eigenen Wert angesprochen wird.</summary>
		/// <param name="entity">Entität die den Context enthält.</param>
		/// <param name="contextPropertyName">Name der Eigenschaft im Context.</param>
		/// <param name="propertyName">Name der Eigenschaft im Eigenen Entitäts Objekt.</param>
		/// <param name="value">Objekt das im Eigenen Entitäts Objekt die Eigenschaft <paramref name="propertyName"/> liefert.</param>
		/// <returns>Die gesuchte Entität.</returns>
		public static IEntity GetContextEntityByValue( this IEntity entity, string contextPropertyName, string propertyName, object value )
		{
			// The context type comes from EntityContextAttribute on the named property; a missing
			// property or attribute raises an exception.
			PropertyInfo propInfo = entity.GetType().GetProperty(contextPropertyName);
            EntityContextAttribute page = propInfo?.GetCustomAttribute<EntityContextAttribute>();
            sytevel.ExceptionFactory.ThrowIf( page == null, "Die Entität '{0}' vom Typ '{1}' hat für die Eigenschaft '{2}' keinen Kontext definiert.", entity.Identity, entity.GetType(), contextPropertyName );
            IEntityContext coll = entity.Session.GetEntityContext( page.Type );
            sytevel.ExceptionFactory.ThrowIf( coll == null, "Der Kontext vom Typ '{0}' für die Entität '{1}' vom Typ '{2}' kann nicht instanziert werden.", page.Type, entity.Identity, entity.GetType() );

            _logger.Trace( "EntityContext - Created: '{0}', '{1}', '{2}'", entity.Identity, entity.GetType(), propertyName );
			coll.FilterCriteria =
				 CriteriaOperator.Parse( propertyName + " = ?", value );
			// Only the first match is returned, or null when none matches.
			return coll.GetEntities().Cast<IEntity>().FirstOrDefault();
		}
		#endregion
	}
}
