/*
 * Category attribute whose constructor argument is a resource key, so option-page categories show
 * translated names.
 */
using System;
using System.ComponentModel;
using System.Text;

namespace GitLineCodeLens.Options
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    internal class LocalizationCategoryAttribute : CategoryAttribute
    {
        public LocalizationCategoryAttribute(string category)
            : base(category)
        {
        }

        /// <summary>
        /// Looks up the key in VSPackage.Culture; a null result makes CategoryAttribute keep the
        /// key itself.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return VSPackage.ResourceManager.GetString(value, VSPackage.Culture);
        }
    }
}
