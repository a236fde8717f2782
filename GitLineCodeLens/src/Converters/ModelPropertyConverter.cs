/*
 * A WPF binding converter that asks an IModelPropertyConverter source for a value of the binding's
 * target type and can halve that value, either as a plain number or as a Point with both
 * coordinates halved. The converter parameter picks the mode.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;


namespace GitLineCodeLens.Converters
{
    internal class ModelPropertyConverter : IValueConverter
    {
        public static readonly ModelPropertyConverter Instance = new ModelPropertyConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IModelPropertyConverter converter)
            {
                // Modes are matched on the parameter's string form: "half", "point", or anything
                // else (including no parameter) to pass the value through unchanged.
                var mode = parameter?.ToString();
                var v = converter.Convert(targetType);
                switch (mode)
                {
                    case "half":
                        return Half(v);
                    case "point":
                        return HalfPoint(v);
                    default:
                        return v;
                }
            }
            // Sources that are not IModelPropertyConverter produce null rather than an error.
            return null;
        }

        /// <summary>
        /// Only double, float and int are halved; int uses integer division, so 7 becomes 3. Any
        /// other type comes back as it was.
        /// </summary>
        private object Half(object o)
        {
            if (o is double doubleValue)
            {
                return doubleValue / 2;
            }
            else if (o is float floatValue)
            {
                return floatValue / 2;
            }
            else if (o is int intValue)
            {
                return intValue / 2;
            }

            return o;
        }

        /// <summary>
        /// Builds a Point from half the value on both axes, e.g. 10.0 gives (5,5). For an int the
        /// division happens before the conversion to double, so 7 gives (3,3). Other types are
        /// returned unchanged, not as a Point.
        /// </summary>
        private object HalfPoint(object o)
        {
            if (o is double doubleValue)
            {
                return new Point(doubleValue / 2, doubleValue / 2);
            }
            else if (o is float floatValue)
            {
                return new Point(floatValue / 2, floatValue / 2);
            }
            else if (o is int intValue)
            {
                return new Point(intValue / 2, intValue / 2);
            }

            return o;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
