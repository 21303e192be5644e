/*
 * Persists per-client UI settings as XML files in one directory: window bounds, font choices, and
 * DevExpress layouts of grids and document panels. Initialize must run first. It creates the
 * directory and loads the file named after the client machine into the static Default instance, or
 * starts from an empty one. Every file name is prefixed with the machine name from
 * RemoteDesktopServicesHelper, so each remote desktop client keeps separate settings. Window
 * entries live in the WindowSettings list, matched by name, and the whole object is rewritten on
 * each SaveWindowSettings. Layout files are written and read directly by the DevExpress
 * serializers and never pass through this object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using NLog;
using sytevel.Client.Core.ui.Extensions;
using sytevel.Client.Core.ui.Settings.Enumerations;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Common.Core.Xml;

namespace sytevel.Client.Core.ui.Settings
{
    public class ClientWindowSettings
    {
        /// <summary>
        /// Set only by Initialize. Save and all layout methods build their file names from it, so
        /// they depend on Initialize having run.
        /// </summary>
        public static String SettingsDirectory { get; private set; }

        public static ClientWindowSettings Default { get; private set; }

        public static String ApplicationName { get; private set; }

        public static void Initialize(string settingsDirectory, String applicationName)
        {
            // Validate
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(settingsDirectory, "settingsDirectory");

            // Prepare Arguments
            if (!Directory.Exists(settingsDirectory))
            {
                Directory.CreateDirectory(settingsDirectory);
            }

            SettingsDirectory = settingsDirectory;
            ApplicationName = applicationName;

            // For example, a machine name "PC1" gives the settings file "PC1.xml" in the settings
            // directory.
            var uniqueClientMachineId = RemoteDesktopServicesHelper.GetClientMachineName();

            // Get StartupSettings
            var clientWindowSettings = new ClientWindowSettings();
            var filename = Path.Combine(settingsDirectory, uniqueClientMachineId + ".xml");
            if (File.Exists(filename))
            {
                // When the file is missing, the constructor defaults remain: an empty window list
                // and the Shell font type.
                clientWindowSettings = XmlHelper.XmlUnSerialize<ClientWindowSettings>(filename);
            }

            // Set in Memory
            Default = clientWindowSettings;
        }

        #region Constructor

        public ClientWindowSettings()
        {
            WindowSettings = new List<WindowSettings>();
            DefaultFontType = FontType.Shell;
        }

        #endregion

        #region Properties

        public List<WindowSettings> WindowSettings { get; set; }

        // UI Font
        public FontType DefaultFontType { get; set; }
        public Single CustomLabelFontSize { get; set; }
        public Single CustomTextFontSize { get; set; }
        public Single CustomEditControlFontSize { get; set; }

        /// <summary>
        /// Starts from SystemFonts.DefaultFont, which is kept for Shell and for any unlisted value.
        /// System and Custom both use IconTitleFont, so Custom changes only the sizes, not the font
        /// name.
        /// </summary>
        public Font GetDefaultFont()
        {
            var result = System.Drawing.SystemFonts.DefaultFont;
            if (DefaultFontType == FontType.System)
            {
                result = System.Drawing.SystemFonts.IconTitleFont;
            }
            else if (DefaultFontType == FontType.Shell)
            {
                result = System.Drawing.SystemFonts.DefaultFont;
            }
            else if (DefaultFontType == FontType.Custom)
            {
                result = System.Drawing.SystemFonts.IconTitleFont;
            }

            return result;
        }

        public String GetDefaultFontName()
        {
            return GetDefaultFont().Name;
        }

        public Single GetDefaultFontSize()
        {
            var result = GetDefaultFont().SizeInPoints;

            // Clamps small system fonts up to 8 points, e.g. a 7.5 point default becomes 8. Larger
            // sizes pass unchanged.
            const Single minFontSize = 8;
            if (result < minFontSize)
            {
                _logger.Debug("GetDefaultFontSize -> SizeInPoints: '{0}', Corrected Result: '{1}'", result, minFontSize);
                result = minFontSize;
            }

            return result;
        }

        /// <summary>
        /// The three size getters share one rule. Only the Custom font type reads the stored custom
        /// size, which is returned as is, without the 8 point minimum. Every other type uses the
        /// clamped default size.
        /// </summary>
        public Single GetLabelFontSize()
        {
            if (DefaultFontType != FontType.Custom)
            {
                return GetDefaultFontSize();
            }
            return CustomLabelFontSize;
        }

        public Single GetTextFontSize()
        {
            if (DefaultFontType != FontType.Custom)
            {
                return GetDefaultFontSize();
            }

            return CustomTextFontSize;
        }

        public Single GetEditControlFontSize()
        {
            if (DefaultFontType != FontType.Custom)
            {
                return GetDefaultFontSize();
            }

            return CustomEditControlFontSize;
        }

        #endregion

        #region Methods

        public void Save()
        {
            var uniqueClientMachineId = RemoteDesktopServicesHelper.GetClientMachineName();

            var filename = Path.Combine(SettingsDirectory, uniqueClientMachineId + ".xml");
            XmlHelper.XmlSerialize(this, filename);
        }

        /// <summary>
        /// Matches on both type and Name, so an entry of another WindowSettings type with the same
        /// name is not returned. When nothing matches, a fresh T with default values and no Name is
        /// returned; it is not added to the list until it is saved.
        /// </summary>
        public T GetWindowSettings<T>(String name) where T : WindowSettings, new()
        {
            var result = default(T);
            result = WindowSettings.OfType<T>().
                Where(s => s.Name == name).
                FirstOrDefault();
            if (result == null)
            {
                result = new T();
            }
            return result;
        }

        /// <summary>
        /// Replaces the first entry with the same Name in place, or appends the entry if none
        /// exists, then rewrites the whole settings file. The name comparison is case sensitive.
        /// </summary>
        public void SaveWindowSettings(WindowSettings windowSettings)
        {
            var settingIndex = WindowSettings.
                Where(s => s.Name == windowSettings.Name).
                FirstOrDefault();
            if (settingIndex == null)
            {
                WindowSettings.Add(windowSettings);
            }
            else
            {
                var index = WindowSettings.IndexOf(settingIndex);
                WindowSettings[index] = windowSettings;
            }
            Save();
        }

        public void SaveLayoutSettings(IDocument document, 
            String id)
        {
            var documentPanel = document.GetDocumentPanel();
            SaveLayoutSettings(documentPanel, id);
        }

        public void SaveLayoutSettings(DataControlBase dataControl, 
            String id)
        {
            // The serialization id set on the control forms part of the file name; without it, or
            // without an id, nothing is saved. Example: id "Orders" and serialization id "grid" on
            // machine "PC1" give "PC1_Orders_grid.xml".
            var settingsId = dataControl?.GetValue(DXSerializer.SerializationIDProperty)?.ToString();

            if (String.IsNullOrEmpty(id) || 
                String.IsNullOrEmpty(settingsId))
            {
                return;
            }

            var uniqueClientMachineId = RemoteDesktopServicesHelper.GetClientMachineName();

            var filename = Path.Combine(
                SettingsDirectory, 
                $"{uniqueClientMachineId}_{id}_{settingsId}.xml");
            dataControl.SaveLayoutToXml(filename);
        }

        public void SaveLayoutSettings(
            DependencyObject dependencyObject, 
            String id)
        {
            var uniqueClientMachineId = RemoteDesktopServicesHelper.GetClientMachineName();

            var filename = Path.Combine(
                SettingsDirectory,
                $"{uniqueClientMachineId}_{id}.xml");
            // No empty-id check is made here, so an empty id on machine "PC1" writes "PC1_.xml".
            // ApplicationName is passed to the serializer and must match on restore.
            DXSerializer.Serialize(dependencyObject, filename, ApplicationName, null);
        }

        public void RestoreLayoutSettings(
            IDocument document, 
            String id)
        {
            var documentPanel = document.GetDocumentPanel();
            RestoreLayoutSettings(documentPanel, id);
        }

        public void RestoreLayoutSettings(
            DataControlBase dataControl, 
            String id)
        {
            var settingsId = 
                dataControl?.GetValue(DXSerializer.SerializationIDProperty)?.ToString();

            if (String.IsNullOrEmpty(id) ||
                String.IsNullOrEmpty(settingsId))
            {
                return;
            }

            var uniqueClientMachineId = RemoteDesktopServicesHelper.GetClientMachineName();

            var filename = Path.Combine(
                SettingsDirectory,
                $"{uniqueClientMachineId}_{id}_{settingsId}.xml");
            // A missing file is not an error. The control keeps its current layout, as on first
            // use.
            if (!File.Exists(filename))
            {
                return;
            }

            dataControl.RestoreLayoutFromXml(filename);
        }

        public void RestoreLayoutSettings(DependencyObject dependencyObject, 
            String id)
        {
            var uniqueClientMachineId = RemoteDesktopServicesHelper.GetClientMachineName();

            var filename = Path.Combine(
                SettingsDirectory,
                $"{uniqueClientMachineId}_{id}.xml");
            if (!File.Exists(filename))
            {
                return;
            }
            // Uses the same file name and application name as the DependencyObject overload of
            // SaveLayoutSettings.
            DXSerializer.Deserialize(dependencyObject, filename, ApplicationName, null);
        }

        #endregion

        #region Fields

        private readonly static Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
