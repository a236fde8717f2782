using System;

namespace GitLineCodeLens.Conventers
{
    internal interface IModelPropertyConverter
    {
        /// <summary>
        /// Produces this value converted to targetType.
        /// </summary>
        object Convert(Type targetType);
    }
}
