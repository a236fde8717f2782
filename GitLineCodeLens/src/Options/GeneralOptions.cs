/*
 * Holds the general settings and their defaults; BaseOptionModel saves each property as JSON under
 * its own name, so renaming a property means its stored value is no longer found and the default
 * here applies.
 */
namespace GitLineCodeLens.Options
{
    internal class GeneralOptions : BaseOptionModel<GeneralOptions>
    {
        public bool ButtomSideDisplay { get; set; } = true;
        public bool ShowDetail { get; set; } = true;
        public double FloatingTextOpacity { get; set; } = 0.8;
        public bool FloatingDisplay { get; set; } = true;
        public bool FloatingDisplayAnimate { get; set; } = true;
        public bool ShowAvatarInLine { get; set; } = true;
        public double AvatarOpacity { get; set; } = 0.8;
        public string Format { get; set; } = "{Author},{Age}・{Message|30}";
        public string ButtomFormat { get; set; } = "{Author} ({Age})";
        /// <summary>
        /// Null means no color was chosen; it is saved as JSON null and restored to null on load.
        /// </summary>
        public System.Nullable<System.Drawing.Color> TextColor { get; set; }
        public bool UseGit { get; set; } = true;
        public bool UncommitHide { get; set; }
        public string CustomAvatarSource { get; set; } = "";
        public string PersonalAccessTokens { get; set; } = "";
        public bool IgnoreTrimWhiteSpace { get; set; } = true;
    };
}
