/*
 * A nullable color model property: unlike ColorProperty, it yields null for a Color target when no
 * value is set.
 */
using GitLineCodeLens.Converters;
using GitLineCodeLens.Models;
using System;
using System.Windows.Media;

namespace GitLineCodeLens.Properties
{
    internal class NullableColorProperty : ModelProperty<Color?>, IModelPropertyConverter
    {
        public NullableColorProperty(IModel parent, string name) : base(parent, name)
        {

        }

        /// <summary>
        /// An unset value gives null rather than a brush.
        /// </summary>
        public static implicit operator SolidColorBrush(NullableColorProperty val)
        {
            Color? value = val.GetValue<Color?>();

            if (value == null)
                return null;

            return new SolidColorBrush(value.Value);
        }

        object IModelPropertyConverter.Convert(Type targetType)
        {
            Color? value = GetValue<Color?>();

            // An unset value gives null here, while ColorProperty gives Transparent.
            if (targetType == typeof(Color))
                return value;

            if (value == null)
                return null;

            return new SolidColorBrush(value.Value);
        }
    }
}
