using System;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;

namespace sytevel.Config
{
    /// <summary>
    /// Base of the plain settings classes of the sytevel.Config namespaces. Every public property keeps the
    /// default its class gives it unless the program's config file holds an appSettings entry named after
    /// the namespace below "sytevel.Config." and the property, e.g.
    /// &lt;add key="Service.Core.CloudService.LicenceFile" value="..."/&gt;.
    /// The file is read again for every new instance, so a changed file applies to the next use.
    /// </summary>
    public abstract class SettingsBase
    {
        protected SettingsBase()
        {
            // The derived class's property initialisers have run already, so entries only override them.
            string prefix = GetType().Namespace.Substring("sytevel.Config.".Length) + ".";
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            KeyValueConfigurationCollection entries = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None).AppSettings.Settings;

            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                KeyValueConfigurationElement entry = entries[prefix + property.Name];
                if (entry != null && property.CanWrite)
                {
                    property.SetValue(this, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(entry.Value));
                }
            }
        }
    }
}
