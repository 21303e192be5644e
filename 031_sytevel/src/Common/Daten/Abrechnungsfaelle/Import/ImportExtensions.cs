using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using DevExpress.Xpo;

namespace sytevel.Common.Core.Xpo.Extensions
{
    public static class SessionXmlExtensions
    {
        /// <summary>
        /// Reads an entity of the session from an XML file written like the XmlSerializer writes it: one element
        /// per property (or its [XmlElement] name); entity properties and XPCollections are read into new
        /// entities of the same session. Elements without a property are skipped.
        /// </summary>
        public static T DeserializeFromXml<T>(this Session session, string fileName) where T : class
        {
            return (T)Read(session, typeof(T), XDocument.Load(fileName).Root);
        }

        private static object Read(Session session, Type type, XElement element)
        {
            object entity = Activator.CreateInstance(type, session);

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                string name = property.GetCustomAttribute<XmlElementAttribute>()?.ElementName;
                XElement child = element.Element(string.IsNullOrEmpty(name) ? property.Name : name);
                if (child == null)
                    continue;

                Type propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (typeof(XPBaseCollection).IsAssignableFrom(propertyType))
                {
                    Type itemType = propertyType.GetGenericArguments().First();
                    var collection = (IList)property.GetValue(entity);
                    foreach (XElement item in child.Elements())
                        collection.Add(Read(session, itemType, item));
                }
                else if (!property.CanWrite || property.GetSetMethod() == null)
                    continue;
                else if (propertyType.GetConstructor(new[] { typeof(Session) }) != null)
                    property.SetValue(entity, Read(session, propertyType, child));
                else if (child.Value.Length == 0 && propertyType != typeof(string))
                    continue;
                else if (propertyType.IsEnum)
                    property.SetValue(entity, Enum.Parse(propertyType, child.Value, true));
                else
                    property.SetValue(entity, Convert.ChangeType(child.Value, propertyType, CultureInfo.InvariantCulture));
            }

            return entity;
        }
    }
}

namespace sytevel.Common.Core.Extensions
{
    public static class InsuranceStatusExtensions
    {
        /// <summary>
        /// Insurance status check of the assistants: an empty status passes unless checkInsuranceStatusExistence
        /// asks for one; otherwise the status must match the status pattern. With throwException an invalid
        /// status throws an ArgumentException that names it.
        /// </summary>
        public static bool IsValidVersichertenstatus(this string status, bool throwException = false, bool checkInsuranceStatusExistence = false)
        {
            bool isValid = string.IsNullOrWhiteSpace(status)
                ? !checkInsuranceStatusExistence
                : sytevel.Model.Data.Abstractions.Abstract.Extensions.ValidationExtensions.IsValidVersichertenstatus(status);

            if (!isValid && throwException)
                throw new ArgumentException($"Der Wert '{status}' ist kein gültiger Versichertenstatus");

            return isValid;
        }
    }
}
