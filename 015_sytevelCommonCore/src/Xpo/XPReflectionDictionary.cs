/*
 * Builds XPO reflection dictionaries from several sources: an explicit type list, the XPBaseEntity
 * subclasses under a type's namespace, types filtered by entity base and attribute, or whole
 * assemblies. Each type added and each class info found is logged at trace level. An instance
 * built with an assembly name sends every class lookup except DevExpress.Xpo.XPObjectType to that
 * assembly. One factory also maps the DevExpress XPObjectType to the DBObjectType table, alongside
 * the second XPObjectType type.
 */
namespace sytevel.Common.Core.Xpo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Attributes;
	using DevExpress.Xpo;
	using DevExpress.Xpo.Metadata;
	using NLog;
	using sytevel.Common.Extensions;
	using DB;

	public class XPReflectionDictionary : ReflectionDictionary
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Holds the assembly that QueryClassInfo uses in place of the caller's. The static
		/// factories use the parameterless constructor, so for them it stays empty.
		/// </summary>
		private string assemblyName = string.Empty;

		public XPReflectionDictionary()
		{
		}

		public XPReflectionDictionary(string assemblyName)
		{
			this.assemblyName = assemblyName;
		}

		public override XPClassInfo QueryClassInfo(string assemblyName, string className)
		{
			// The exact, case-sensitive name DevExpress.Xpo.XPObjectType keeps the caller's
			// assembly name. Every other class name is looked up in the stored assembly.
			if (!className.Equals("DevExpress.Xpo.XPObjectType", StringComparison.Ordinal))
			{
				assemblyName = this.assemblyName;
				logger.Trace("QueryClassInfo - override AssemblyName: '{0}' for ClassName: '{1}'", assemblyName, className);
			}

			return base.QueryClassInfo(assemblyName, className);
		}

		/// <summary>
		/// Es werden immer 2 XPObjectType-Klassen registriert: eine aus DevExpress.Xpo und eine aus sytevel.Common.Core.Xpo.DB.
		/// Der Klasse aus DevExpress.Xpo wird die Tabelle DBObjectType zugeordnet.
		/// </summary>
		public static XPReflectionDictionary GetXPObjectTypeTableDictionary()
		{
			Type[] persTypes =
				{
					typeof(DB.XPObjectType),
 typeof(DevExpress.Xpo.XPObjectType)
				};
			var dict = new XPReflectionDictionary();
			dict.CollectClassInfos(persTypes);

			// Only the DevExpress.Xpo.XPObjectType class info is changed; the DB.XPObjectType
			// class info stays as collected.
			foreach (XPClassInfo ci in dict.Classes)
			{
				if (ci.ClassType == typeof(DevExpress.Xpo.XPObjectType))
				{
					// The old attribute is removed first, so the class info ends with a single
					// PersistentAttribute, and that one names DBObjectType.
					ci.RemoveAttribute(typeof(PersistentAttribute));
					ci.AddAttribute(new PersistentAttribute("DBObjectType"));
				}
			}

			return dict;
		}

		/// <summary>Gets the dictionary.</summary>
		/// <param name="persistentTypes">List of persistents.</param>
		/// <returns>The dictionary.</returns>
		public static XPReflectionDictionary GetDictionary(Type[] persistentTypes)
		{
			// The types are taken exactly as given; unlike the scanning overloads,
			// SearchResultEntity is not added here.
			var dict = new XPReflectionDictionary();
			dict.CollectClassInfos(persistentTypes);
			return dict;
		}

		public static XPReflectionDictionary GetDictionary(Type persistentType, bool recursive = true)
		{
			var dict = new XPReflectionDictionary();

			Assembly asm = persistentType.Assembly;
			var rootNamespace = persistentType.Namespace;

			// GetTypes throws ReflectionTypeLoadException when a type in the assembly cannot be
			// loaded, so the scan never starts in that case.
			var types = asm.GetTypes();
			if (recursive)
			{
				// A type qualifies when it is a non-generic XPBaseEntity subclass without
				// InMemoryEntityAttribute. Namespace matching is a plain string prefix, so a root
				// of A.B also accepts A.B.C and A.BC.
				types = types.Where(
					t => t != null && t.Namespace != null && t.Namespace.StartsWith(rootNamespace, StringComparison.Ordinal)
						&& t.IsSubclassOf(typeof(XPBaseEntity)) && !t.IsGenericType && t.GetCustomAttribute<InMemoryEntityAttribute>() == null)
					.ToArray();
			}
			else
			{
				// In the non-recursive case, only the exact namespace of persistentType counts.
				types = types.Where(
					t => t != null && t.Namespace != null && t.Namespace.Equals(rootNamespace, StringComparison.Ordinal)
						&& t.IsSubclassOf(typeof(XPBaseEntity)) && !t.IsGenericType && t.GetCustomAttribute<InMemoryEntityAttribute>() == null)
					.ToArray();
			}

			var persistentTypes = types.ToList();
			// SearchResultEntity is added whatever the namespace filter produced.
			persistentTypes.Add(typeof(sytevel.Common.Core.Xpo.Search.SearchResultEntity));
			foreach (Type typeRegistered in persistentTypes)
			{
				logger.Trace("add Type '{0}' to ReflectionDictionary", typeRegistered.FullName);
			}

			dict.CollectClassInfos(persistentTypes.ToArray());
			foreach (XPClassInfo ci in dict.Classes)
			{
				logger.Trace("found Type '{0}' in ReflectionDictionary", ci.FullName);
			}

			return dict;
		}

		/// <summary>
		/// Nur Klasse finden die ein bestimtes Attribut haben und das enthaltende Interface eine bestimmten Basis hat.
		/// </summary>
		public static XPReflectionDictionary GetDictionary<TEntity, TAttribute>(bool recursive = true)
			where TEntity : class, IEntity
			where TAttribute : Attribute
		{
			var dict = new XPReflectionDictionary();
			Assembly asm = typeof(TEntity).Assembly;
			var rootNamespace = typeof(TEntity).Namespace;

			var withType = asm.GetTypes();

			if (recursive)
			{
				// A type qualifies when it derives from TEntity or implements an interface with
				// TEntity's full name, and it carries TAttribute, inherited attributes included.
				// Generic and InMemoryEntity types are not excluded here, and SearchResultEntity
				// is not added.
				withType = withType.Where(
					t => t != null && t.Namespace != null && t.Namespace.StartsWith(rootNamespace, StringComparison.Ordinal) && (t.IsSubclassOf(typeof(TEntity))
						|| (t.GetInterface(typeof(TEntity).FullName) != null))
					&& t.GetCustomAttributes(typeof(TAttribute), true).Length > 0)
					.ToArray();
			}
			else
			{
				withType = withType.Where(
					t => t != null && t.Namespace != null && t.Namespace.Equals(rootNamespace, StringComparison.Ordinal)
						&& (t.IsSubclassOf(typeof(TEntity)) || (t.GetInterface(typeof(TEntity).FullName) != null))
					&& t.GetCustomAttributes(typeof(TAttribute), true).Length > 0)
					.ToArray();
			}

			var persistentTypes = withType.ToList();
			foreach (Type typeRegistered in persistentTypes)
			{
				logger.Trace("add Type '{0}' to ReflectionDictionary", typeRegistered.FullName);
			}

			dict.CollectClassInfos(persistentTypes.ToArray());
			foreach (XPClassInfo ci in dict.Classes)
			{
				logger.Trace("found Type '{0}' in ReflectionDictionary", ci.FullName);
			}

			return dict;
		}

		/// <summary>
		/// Applies the XPBaseEntity filter to every given assembly with no namespace restriction,
		/// combining the lists assembly by assembly through Merge.
		/// </summary>
		public static XPReflectionDictionary GetDictionary(Assembly[] persistentObjectsAssemblies)
		{
			var dict = new XPReflectionDictionary();
			IList<Type> persistentObjects = new List<Type>();

			foreach (Assembly persistentObjectsAssembly in persistentObjectsAssemblies)
			{
				var types = persistentObjectsAssembly.GetTypes();

				types = types.Where(
					t => t != null && t.Namespace != null && t.IsSubclassOf(typeof(XPBaseEntity)) && !t.IsGenericType && t.GetCustomAttribute<InMemoryEntityAttribute>() == null)
					.ToArray();

				persistentObjects = persistentObjects.Merge(types.ToList());
			}

			// As in the single-type scan, SearchResultEntity is added after all assemblies are
			// combined.
			persistentObjects.Add(typeof(sytevel.Common.Core.Xpo.Search.SearchResultEntity));

			foreach (Type typeRegistered in persistentObjects)
			{
				logger.Trace("add Type '{0}' to ReflectionDictionary", typeRegistered.FullName);
			}

			dict.CollectClassInfos(persistentObjects.ToArray());
			foreach (XPClassInfo ci in dict.Classes)
			{
				logger.Trace("found Type '{0}' in ReflectionDictionary", ci.FullName);
			}

			return dict;
		}
	}
}
