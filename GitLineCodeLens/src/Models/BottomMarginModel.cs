/*
 * View model for the bottom margin: an avatar image and a text line.
 */
using GitLineCodeLens.Properties;
using GitLineCodeLens.Converters;
using System.Runtime.CompilerServices;

namespace GitLineCodeLens.Models
{
    internal class BottomMarginModel : BaseModel
    {
        public ImageProperty AvatarSource => GetProperty<ImageProperty>();
        public ModelProperty<string> Text => GetProperty<ModelProperty<string>>();
    }
}
