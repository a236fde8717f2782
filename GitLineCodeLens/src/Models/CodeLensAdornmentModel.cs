/*
 * View model for the inline adornment: avatar image, visibility, size, corner radius and border,
 * the blame text and the line spacing.
 */
using GitLineCodeLens.Converters;
using GitLineCodeLens.Properties;
using System.Runtime.CompilerServices;
using System.Windows;

namespace GitLineCodeLens.Models
{
    internal class CodeLensAdornmentModel : BaseModel
    {
        /// <summary>
        /// ImageProperty can hand a binding either the raw bytes or an ImageSource built from them.
        /// </summary>
        public ImageProperty AvatarSource => GetProperty<ImageProperty>();
        public ModelProperty<Visibility> AvatarVisibility => GetProperty<ModelProperty<Visibility>>();
        public ModelProperty<string> Text => GetProperty<ModelProperty<string>>();
        public ModelProperty<double> AvatarSize => GetProperty<ModelProperty<double>>();
        public ModelProperty<CornerRadius> AvatarRadius => GetProperty<ModelProperty<CornerRadius>>();
        public ModelProperty<double> AvatarBorderSize => GetProperty<ModelProperty<double>>();
        public ModelProperty<double> LineSpace => GetProperty<ModelProperty<double>>();
    }
}
