using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Liest die Xml Dokumentation (Datei &lt;Assembly&gt;.xml neben der Assembly).
    /// </summary>
    public static class XmlDocumentationExtensions
    {
        /// <summary> Geladene Dokumentationen je Assembly; null, wenn es keine gibt. </summary>
        private static readonly ConcurrentDictionary<Assembly, XDocument> _documents = new ConcurrentDictionary<Assembly, XDocument>();

        /// <summary>
        /// Liefert den Text des &lt;summary&gt;-Elements eines Members; eine leere Zeichenfolge,
        /// wenn keine Dokumentation vorhanden ist.
        /// </summary>
        public static string GetXmlDocumentation(this MemberInfo memberInfo)
        {
            var type = memberInfo as Type ?? memberInfo.DeclaringType;
            var document = _documents.GetOrAdd(type.Assembly, LoadDocument);
            if (document == null)
            {
                return string.Empty;
            }

            var id = GetMemberId(memberInfo);
            var summary = document.Descendants("member").FirstOrDefault(m => (string)m.Attribute("name") == id)?.Element("summary");

            return summary == null ? string.Empty : string.Join(" ", summary.Value.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static XDocument LoadDocument(Assembly assembly)
        {
            var path = Path.ChangeExtension(assembly.Location, ".xml");
            return !string.IsNullOrEmpty(assembly.Location) && File.Exists(path) ? XDocument.Load(path) : null;
        }

        /// <summary>
        /// Bildet den Namen, unter dem der Compiler den Member in die Dokumentation schreibt,
        /// z.B. "P:Namespace.Typ.Eigenschaft" oder "M:Namespace.Typ.Methode(System.String)".
        /// </summary>
        private static string GetMemberId(MemberInfo memberInfo)
        {
            switch (memberInfo)
            {
                case Type type:
                    return "T:" + TypeName(type);
                case PropertyInfo property:
                    return "P:" + TypeName(property.DeclaringType) + "." + property.Name;
                case FieldInfo field:
                    return "F:" + TypeName(field.DeclaringType) + "." + field.Name;
                case EventInfo eventInfo:
                    return "E:" + TypeName(eventInfo.DeclaringType) + "." + eventInfo.Name;
                case MethodBase method:
                    var parameters = method.GetParameters();
                    var name = method.IsConstructor ? "#ctor" : method.Name;
                    if (method.IsGenericMethod)
                    {
                        name += "``" + method.GetGenericArguments().Length;
                    }

                    return "M:" + TypeName(method.DeclaringType) + "." + name
                        + (parameters.Length == 0 ? string.Empty : "(" + string.Join(",", parameters.Select(p => TypeName(p.ParameterType))) + ")");
                default:
                    return memberInfo.Name;
            }
        }

        private static string TypeName(Type type)
        {
            if (type.IsGenericParameter)
            {
                return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition;
            }

            if (type.IsByRef)
            {
                return TypeName(type.GetElementType()) + "@";
            }

            if (type.IsArray)
            {
                return TypeName(type.GetElementType()) + "[]";
            }

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                var definition = type.GetGenericTypeDefinition().FullName;
                return definition.Substring(0, definition.IndexOf('`')).Replace('+', '.')
                    + "{" + string.Join(",", type.GetGenericArguments().Select(TypeName)) + "}";
            }

            return (type.FullName ?? type.Name).Replace('+', '.');
        }
    }
}
