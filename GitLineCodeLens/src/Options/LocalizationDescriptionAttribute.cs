/*
 * Description attribute that treats its constructor argument as a resource key and resolves it
 * each time Description is read, falling back to the key itself.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Text;

namespace GitLineCodeLens.Options
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    internal class LocalizationDescriptionAttribute : DescriptionAttribute
    {
        public LocalizationDescriptionAttribute(string description) : base(description)
        {
        }

        public override string Description
        {
            get
            {
                string desc = null;
                // A missing resource file is swallowed here and a missing entry returns null, so
                // both end with the raw key shown as written.
                try
                {
                    desc = VSPackage.ResourceManager.GetString(DescriptionValue, VSPackage.Culture);
                }
                catch (MissingManifestResourceException)
                {
                }

                return desc ?? DescriptionValue;
            }
        }
    }
}
