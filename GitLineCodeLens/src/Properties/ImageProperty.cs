/*
 * A model property holding image bytes that can be handed to bindings as the bytes themselves or
 * as an ImageSource.
 */
using GitLineCodeLens.Converters;
using GitLineCodeLens.Models;
using System;
using System.Windows.Media;

namespace GitLineCodeLens.Properties
{
    internal class ImageProperty : ModelProperty<byte[]>, IModelPropertyConverter
    {
        public ImageProperty(IModel parent, string name) : base(parent, name)
        {

        }

        object IModelPropertyConverter.Convert(Type targetType)
        {
            if (targetType == typeof(byte[]))
                return Value;

            if (targetType == typeof(ImageSource))
                return ImageConverter.Instance.Convert(Value, targetType, null, null);

            // Target types other than byte[] and ImageSource get null.
            return null;
        }

        public static implicit operator ImageSource(ImageProperty val)
        {
            // A null property passes null bytes to the converter instead of throwing.
            return ImageConverter.Instance.Convert(val?.Value, typeof(ImageSource), null, null) as ImageSource;
        }
    }
}
