/*
 * A color model property that can also be read as a brush, and that falls back to Transparent when
 * a plain Color is requested but no value is set.
 */
using GitLineCodeLens.Converters;
using GitLineCodeLens.Models;
using System;
using System.Windows.Media;

namespace GitLineCodeLens.Properties
{
    internal class ColorProperty : ModelProperty<Color>, IModelPropertyConverter
    {
        public ColorProperty(IModel parent, string name) : base(parent, name)
        {

        }

        /// <summary>
        /// A stored Color matches Color?, so it yields a new brush. An unset value yields null.
        /// </summary>
        public static implicit operator SolidColorBrush(ColorProperty val)
        {
            Color? value = val.GetValue<Color?>();

            if (value == null)
                return null;

            return new SolidColorBrush(value.Value);
        }

        object IModelPropertyConverter.Convert(Type targetType)
        {
            Color? value = GetValue<Color?>();

            // Binding to a Color never yields null. For example, an unset value bound to a Color
            // target gives Transparent.
            if (targetType == typeof(Color))
                return value ?? Colors.Transparent;

            if (value == null)
                return null;

            return new SolidColorBrush(value.Value);
        }
    }
}
