/*
 * Keeps one shared options object of type T, loaded from the Visual Studio user settings store and
 * written back to it. Each public property whose type is public and serializable is stored as a
 * JSON string in the CollectionName collection, keyed by the property's name. The shared object is
 * built on first request by CreateAsync, which constructs T and runs LoadAsync. Other instances,
 * such as an options page's own copy, can also be saved; SaveAsync then reloads the shared object
 * so readers of Instance see the new values.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell.Settings;
using Microsoft.VisualStudio.Threading;
using Newtonsoft.Json;

namespace GitLineCodeLens.Options
{
    /// <summary>
    /// T must be the deriving class itself, so the static members below exist once per concrete
    /// options type and CreateAsync can construct it with new T().
    /// </summary>
    internal abstract class BaseOptionModel<T>
        where T : BaseOptionModel<T>, new()
    {
        /// <summary>
        /// Built on the first GetValueAsync and then reused, so every later Instance or
        /// GetLiveInstanceAsync call returns the same loaded object.
        /// </summary>
        private static readonly AsyncLazy<T> _liveModel = new AsyncLazy<T>(CreateAsync, ThreadHelper.JoinableTaskFactory);
        private static readonly AsyncLazy<ShellSettingsManager> _settingsManager = new AsyncLazy<ShellSettingsManager>(GetSettingsManagerAsync, ThreadHelper.JoinableTaskFactory);

        public static T Instance
        {
            get
            {
                // In most cases, it is safer to switch to the main thread.  Doing
                // this prevents CS8032 from occurring (An instance of analyzer cannot be created
                // from).  You can move off the main thread depending on your needs,
                // but you must then take extra care in the area of drawing to the
                // adornment layer or working with any UI.
                //
                // Once on the main thread, the value can be returned immediately.
                //
                if (ThreadHelper.CheckAccess())
                {
                    return ThreadHelper.JoinableTaskFactory.Run(GetLiveInstanceAsync);
                }
                else
                {
                    return ThreadHelper.JoinableTaskFactory.Run(async () =>
                    {
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                        return await GetLiveInstanceAsync();
                    });
                }
            }
        }

        public static Task<T> GetLiveInstanceAsync()
        {
            return _liveModel.GetValueAsync();
        }

        public static async Task<T> CreateAsync()
        {
            var instance = new T();
            await instance.LoadAsync();
            return instance;
        }

        /// <summary>
        /// Name of the settings-store collection; a derived type can override it to keep its values
        /// apart.
        /// </summary>
        protected virtual string CollectionName { get; } = "GitCodeLensShow.Options.GeneralOptions";

        public virtual void Load()
        {
            ThreadHelper.JoinableTaskFactory.Run(LoadAsync);
        }

        public virtual async Task LoadAsync()
        {
            try
            {
                var settingsManager = await _settingsManager.GetValueAsync();
                var settingsStore = settingsManager.GetReadOnlySettingsStore(SettingsScope.UserSettings);
                // Set on every load, even when the collection is missing, because the early return
                // below comes after it.
                Utilities.AvatarCachePath = Path.Combine(settingsManager.GetApplicationDataFolder(ApplicationDataFolder.LocalSettings), "AvatarCache");

                // No collection means nothing was ever saved, so every property keeps its
                // initializer default.
                if (!settingsStore.CollectionExists(CollectionName))
                {
                    return;
                }

                // An exception for one property is swallowed so the rest still load, and that
                // property keeps its current value.
                foreach (var propertyInfo in GetOptionProperties().ToArray())
                {
                    try
                    {
                        var value = settingsStore.GetString(CollectionName, propertyInfo.Name);

                        object deserializedValue = DeserializeValue(value, propertyInfo.PropertyType);

                        // A stored JSON null deserializes to null; for a Nullable<> property such
                        // as an unset color, that null is assigned so the property is cleared
                        // rather than left at its prior value.
                        if (deserializedValue == null && !string.IsNullOrWhiteSpace(value) &&
                            propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            propertyInfo.SetValue(this, value: null);
                            continue;
                        }

                        if (deserializedValue != null)
                        {
                            propertyInfo.SetValue(this, deserializedValue);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public virtual void Save()
        {
            ThreadHelper.JoinableTaskFactory.Run(SaveAsync);
        }

        public virtual async Task SaveAsync()
        {
            var settingsManager = await _settingsManager.GetValueAsync();
            var settingsStore = settingsManager.GetWritableSettingsStore(SettingsScope.UserSettings);

            if (!settingsStore.CollectionExists(CollectionName))
            {
                settingsStore.CreateCollection(CollectionName);
            }

            // Every option is written, changed or not, and a null value becomes the JSON text
            // null, which LoadAsync handles as described there.
            foreach (var propertyInfo in GetOptionProperties().ToArray())
            {
                var value = SerializeValue(propertyInfo.GetValue(this));
                settingsStore.SetString(CollectionName, propertyInfo.Name, value);
            }

            T liveModel = await GetLiveInstanceAsync();

            // When an options page saved its own copy, the shared object reloads from the store so
            // it picks up what was just written.
            if (this != liveModel)
            {
                await liveModel.LoadAsync();
                _ = Instance as GeneralOptions;
            }
        }

        protected virtual string SerializeValue(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        protected virtual object DeserializeValue(string value, Type type)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return JsonConvert.DeserializeObject(value, type);
        }

        private static async Task<ShellSettingsManager> GetSettingsManagerAsync()
        {
            var service = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsSettingsManager)) as IVsSettingsManager;
            // Throws if the settings manager service is not available, so the lazy value fails
            // instead of holding null.
            Microsoft.Assumes.Present(service);
            return new ShellSettingsManager(service);
        }

        private System.Collections.Generic.IEnumerable<PropertyInfo> GetOptionProperties()
        {
            // Only public properties are returned; for GeneralOptions the static Instance property
            // is skipped because that type is internal and fails IsPublic.
            return GetType().GetProperties().Where(p => p.PropertyType.IsSerializable && p.PropertyType.IsPublic);
        }
    }
}
