/*
 * A one-way WPF binding converter that decodes a byte array holding encoded image data into a
 * BitmapFrame for display, returning null for null or non-byte-array values.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.IO;


namespace GitLineCodeLens.Converters
{
    public class ImageConverter : IValueConverter
    {

        public static readonly ImageConverter Instance = new ImageConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                using (var stream = new MemoryStream(bytes))
                {
                    // BitmapCacheOption.OnLoad decodes the whole image here, while the stream is
                    // still open; without it the frame would try to read from the MemoryStream
                    // after the using block has disposed it.
                    return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }

            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
