/*
 * A one-way binding converter that turns whether a value is empty into a Visibility or a bool.
 * Parameter "no" means visible or true when the value is null, "yes" means the opposite. An
 * IModelPropertyConverter counts as empty when the value it converts to for the target type is
 * null.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;


namespace GitLineCodeLens.Converters
{
    internal class OneWayConverter : IValueConverter
    {
    
        public static readonly OneWayConverter Instance = new OneWayConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any parameter other than "no" or "yes", including a missing one, yields null.
            switch (parameter?.ToString())
            {
                case "no": // 空值时候可见
                    if (targetType == typeof(Visibility))
                    {
                        return IsNull(value, targetType) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (targetType == typeof(bool))
                    {
                        return IsNull(value, targetType);
                    }
                    // Target types other than Visibility and bool are not supported and give null.
                    return null;
                case "yes": // 空值时候不可见
                    if (targetType == typeof(Visibility))
                    {
                        return IsNull(value, targetType) ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (targetType == typeof(bool))
                    {
                        return !IsNull(value, targetType);
                    }
                    return null;
            }
            return null;
        }

        /// <summary>
        /// For an IModelPropertyConverter, the object itself is never null, so emptiness is judged
        /// by what it converts to for the requested target type.
        /// </summary>
        private bool IsNull(object value, Type targetType)
        {
            if (value is IModelPropertyConverter converter)
            {
                return converter.Convert(targetType) == null;
            }
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
