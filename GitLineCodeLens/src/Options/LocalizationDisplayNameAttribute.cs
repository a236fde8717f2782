/*
 * Display name attribute that resolves its constructor argument as a resource key each time
 * DisplayName is read.
 */
using System;
using System.ComponentModel;

namespace GitLineCodeLens.Options
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    internal sealed class LocalizationDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Holds the resource key, which is also the fallback text; the base class value is never
        /// set, and the override does not read it.
        /// </summary>
        private string name;

        public override string DisplayName
        {
            get
            {
                string desc = null;
                try
                {
                    // GetString returns null for an absent key, and a missing resource file throws
                    // and is swallowed; both cases fall through to the key.
                    desc = VSPackage.ResourceManager.GetString(name, VSPackage.Culture);
                }
                catch (System.Resources.MissingManifestResourceException)
                {
                }

                return desc ?? name;
            }
        }

        public LocalizationDisplayNameAttribute(string name)
        {
            this.name = name;
        }
    }
}
