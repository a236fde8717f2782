/*
 * Declares conversion of a model property value into a requested type.
 */
using System;

namespace GitLineCodeLens.Converters
{
    internal interface IModelPropertyConverter
    {
        object Convert(Type targetType);
    }
}
