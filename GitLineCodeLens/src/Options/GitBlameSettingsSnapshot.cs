/*
 * Holds the "gitBlame" settings as typed setting values: local Git use, whitespace handling,
 * display of uncommitted lines, avatar source and opacity, inline and margin blame toggles and
 * formats, trigger mode, text color and opacity, and an access token.
 */
using Microsoft.VisualStudio.Extensibility.Settings;

namespace GitLineCodeLens.Options
{
    /// <summary>
    /// Every property starts as null, and stays null until an update sets it, so readers must
    /// expect unset values.
    /// </summary>
    public class GitBlameSettingsSnapshot
    {
        public SettingValue<bool> UseLocalGit { get; set; }
        public SettingValue<bool> IgnoreTrimWhiteSpace { get; set; }
        public SettingValue<bool> HideUncommitInformation { get; set; }
        public SettingValue<string> CustomAvatarSource { get; set; }
        public SettingValue<bool> InlineBlameEnable { get; set; }
        public SettingValue<bool> InlineBlameAnimateEnable { get; set; }
        public SettingValue<string> InlineBlameTriggerMode { get; set; }
        /// <summary>
        /// Opacity values are decimals, matching the numeric type of the settings API.
        /// </summary>
        public SettingValue<decimal> InlineBlameTextOpacity { get; set; }
        public SettingValue<string> InlineBlameTextColor { get; set; }
        public SettingValue<string> InlineBlameFormat { get; set; }
        public SettingValue<bool> ShowAvatarInLine { get; set; }
        public SettingValue<decimal> AvatarOpacity { get; set; }
        public SettingValue<bool> MarginBlameEnable { get; set; }
        public SettingValue<string> MarginBlameFormat { get; set; }
        public SettingValue<string> PersonalAccessToken { get; set; }
    }
}
