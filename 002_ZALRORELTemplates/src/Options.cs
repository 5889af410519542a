/*
 * Saves the options page's settings to the Visual Studio user settings store and reads them back.
 * ZALRORELOptionsPage builds a BaseOptionsModel over the shell settings manager when it is
 * constructed, and its load and save overrides pass the page itself to that model. The model
 * reflects over the writable properties declared on T and converts each one with its
 * TypeConverter. It stores the resulting string under the property name, in a collection named
 * after T's full type name. Loading skips a missing collection or property, so those properties
 * keep their current values.
 */
#nullable enable

using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell.Settings;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace ZALRORELTemplates
{
    internal class BaseOptionsModel<T>
    {
        ShellSettingsManager settingsManager;
        /// <summary>
        /// Defaults to T's full name, for example "ZALRORELTemplates.ZALRORELOptionsPage", and is
        /// the collection key used by both SaveSettings and LoadSettings.
        /// </summary>
        protected virtual string CollectionName { get; } = typeof(T).FullName;

        public BaseOptionsModel(ShellSettingsManager settingsManager)
        {
            this.settingsManager = settingsManager;
        }

        public void SaveSettings(T options)
        {
            WritableSettingsStore writableSettingsStore = settingsManager.GetWritableSettingsStore(SettingsScope.UserSettings);
            // SetString writes into an existing collection, so the collection is created on the
            // first save.
            if (!writableSettingsStore.CollectionExists(CollectionName))
                writableSettingsStore.CreateCollection(CollectionName);

            foreach (System.Reflection.PropertyInfo setting in GetOptionProperties())
            {
                TypeConverter converter = TypeDescriptor.GetConverter(setting.PropertyType);
                string value = converter.ConvertToString(setting.GetValue(options));
                writableSettingsStore.SetString(CollectionName, setting.Name, value);
            }
        }

        public void LoadSettings(T options)
        {
            SettingsStore readOnlySettingsStore = settingsManager.GetReadOnlySettingsStore(SettingsScope.UserSettings);
            // If nothing has been saved yet, the method returns and the property initializers stay
            // in effect.
            if (!readOnlySettingsStore.CollectionExists(CollectionName))
                return;

            foreach (System.Reflection.PropertyInfo setting in GetOptionProperties())
            {
                // A property that has never been saved keeps its current value instead of being
                // overwritten.
                if (!readOnlySettingsStore.PropertyExists(CollectionName, setting.Name))
                    continue;
                string value = readOnlySettingsStore.GetString(CollectionName, setting.Name);
                TypeConverter converter = TypeDescriptor.GetConverter(setting.PropertyType);
                // This reverses the ConvertToString step in SaveSettings, turning the stored text
                // back into the property's type.
                object convertedValue = converter.ConvertFromString(value);
                setting.SetValue(options, convertedValue);
            }
        }

        private IEnumerable<System.Reflection.PropertyInfo> GetOptionProperties()
        {
            // Only writable public properties declared on T itself (not those T inherits, such as
            // Site) whose type is public and serializable are stored; a string qualifies.
            return typeof(T).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)
                .Where(p => p.CanWrite && p.PropertyType.IsSerializable && p.PropertyType.IsPublic);
        }
    }

    [ComVisible(true)]
    public class ZALRORELOptionsPage : DialogPage
    {
        private BaseOptionsModel<ZALRORELOptionsPage> _model;

        [Category("Microsoft Flight Simulator 2024")]
        [DisplayName("ZALROREL 2024 SDK Location")]
        [Description("Path to the sdk install folder")]
        [DefaultValue("C:\\ZALROREL 2024 SDK\\")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public string zalrorelSdkPath { get; set; } = "C:\\ZALROREL 2024 SDK\\";

        public ZALRORELOptionsPage()
        {
            // The GetService call below must run on the UI thread, so the page can only be
            // constructed there.
            ThreadHelper.ThrowIfNotOnUIThread();
            IVsSettingsManager settingsManager = (IVsSettingsManager)ServiceProvider.GlobalProvider.GetService(typeof(SVsSettingsManager));
            _model = new BaseOptionsModel<ZALRORELOptionsPage>(new ShellSettingsManager(settingsManager));
        }

        /// <summary>
        /// Replaces DialogPage's default storage with the reflection-based model, which is shared
        /// with SaveSettingsToStorage.
        /// </summary>
        public override void LoadSettingsFromStorage()
        {
            _model.LoadSettings(this);
        }

        public override void SaveSettingsToStorage()
        {
            _model.SaveSettings(this);
        }
    }
}
