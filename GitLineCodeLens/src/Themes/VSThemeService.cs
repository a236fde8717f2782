/*
 * Looks up Visual Studio theme colors by resource key and writes them into ColorProperty values.
 * GetEditorColor tries the editor appearance theme first, then GetThemeColor, which reads the
 * themed color and, when it has zero red, green and blue and a default was given, asks the current
 * theme before returning the default. EditorUpdate and Update store the result or, when it is
 * null, the default.
 */
using GitLineCodeLens.Extensions;
using GitLineCodeLens.Properties;
using Microsoft.Internal.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using System;
using System.Reflection;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace GitLineCodeLens.Themes
{
    internal class VSThemeService
    {
        private readonly IVsColorThemeService _themeService;
        /// <summary>
        /// Resolved once per service on first use of EditorAppearance; Theme.Update builds a new
        /// service each call, so every update looks it up again.
        /// </summary>
        private readonly Lazy<IVsColorTheme> _appearance;

        /// <summary>
        /// Reflection reaches a property not declared on the interface; a missing property, a
        /// non-Guid value or any exception yields null, which sends GetEditorColor straight to
        /// GetThemeColor.
        /// </summary>
        private IVsColorTheme GetColorTheme()
        {
            try
            {
                // Get the type of the runtime instance of the interface object 
                var type = _themeService.GetType();

                // Get the PropertyInfo instance for the property using is name
                var property = type.GetProperty("EditorAppearance", BindingFlags.Instance | BindingFlags.Public);

                // Check that the property exists
                if (property != null)
                {
                    // Invoke the property getter on the service interaface object
                    var result = property.GetValue(_themeService);

                    if (result is System.Guid guid)
                    {
                        return _themeService.Themes.GetThemeFromId(guid);
                    }
                }
            }
            catch { }

            return default;
        }

        public IVsColorTheme EditorAppearance => _appearance.Value;
        public IVsColorThemeService ThemeService => _themeService;

        public VSThemeService()
        {
            _themeService = Package.GetGlobalService(typeof(SVsColorThemeService)) as IVsColorThemeService;
            _appearance = new Lazy<IVsColorTheme>(GetColorTheme);
        }

        public void EditorUpdate(ColorProperty property, ThemeResourceKey key, Color? defaultValue = null)
        {
            var result = GetEditorColor(key, defaultValue);
            property.SetValue(result ?? defaultValue);
        }

        public void Update(ColorProperty property, ThemeResourceKey key, Color? defaultValue = null)
        {
            var result = GetThemeColor(key, defaultValue);
            property.SetValue(result ?? defaultValue);
        }

        public Color? GetEditorColor(ThemeResourceKey key, Color? defaultValue = null)
        {
            var result = EditorAppearance?.GetColor(key);
            if (result != null)
            {
                return result;
            }

            return GetThemeColor(key, defaultValue);
        }

        public Color? GetThemeColor(ThemeResourceKey key, Color? defaultValue = null)
        {
            var color = VSColorTheme.GetThemedColor(key);
            // Zero RGB counts as absent only when a default exists: a key yielding 0,0,0 with a
            // gray default returns the current theme's color if it has one, else the gray; with no
            // default the black is returned.
            if ((color.B | color.R | color.G) == 0 && defaultValue != null)
            {
                var result = _themeService.CurrentTheme.GetColor(key);
                if (result == null)
                {
                    return defaultValue;
                }
                else
                {
                    return result;
                }
            }
            // Copies the themed color's components, alpha included, into a WPF Color.
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
