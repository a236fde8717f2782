/*
 * View model for a blame hunk's detail view: author, commit hash in full and short form, message,
 * date, visibility of three navigation or diff parts, and avatar bytes.
 */
using GitLineCodeLens.Properties;
using System.Windows;

namespace GitLineCodeLens.Models
{
    internal class HunkDetailModel : BaseModel
    {
        public ModelProperty<string> Name => GetProperty<ModelProperty<string>>();
        public ModelProperty<string> Email => GetProperty<ModelProperty<string>>();
        public ModelProperty<string> SHA => GetProperty<ModelProperty<string>>();
        public ModelProperty<string> SHAShort => GetProperty<ModelProperty<string>>();
        public ModelProperty<string> Message => GetProperty<ModelProperty<string>>();
        public ModelProperty<string> Date => GetProperty<ModelProperty<string>>();
        public ModelProperty<Visibility> NextVisibility => GetProperty<ModelProperty<Visibility>>();
        public ModelProperty<Visibility> PrevVisibility => GetProperty<ModelProperty<Visibility>>();
        public ModelProperty<Visibility> DiffVisibility => GetProperty<ModelProperty<Visibility>>();
        /// <summary>
        /// A plain byte[] property, unlike the ImageProperty used by the other models, so its
        /// conversion returns the raw bytes unchanged.
        /// </summary>
        public ModelProperty<byte[]> AvatarSource => GetProperty<ModelProperty<byte[]>>();
    }
}
