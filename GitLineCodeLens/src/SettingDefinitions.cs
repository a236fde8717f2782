/*
 * Declares the extension's user settings as static properties marked VisualStudioContribution,
 * arranged as a tree: one root category with four child categories (general, inline blame, margin
 * blame, GitHub) whose Order values 0 to 3 fix their sequence. Display names and descriptions are
 * %-delimited localization keys, not literal text. EnabledWhen rules tie several settings to a
 * boolean elsewhere in the tree, so the dependent option is only editable while that boolean is
 * true. Static property initializers run in textual order, so every category or rule must
 * reference a property declared above it; a reference to one declared further down would see null.
 */
using Microsoft.VisualStudio.Extensibility;
using Microsoft.VisualStudio.Extensibility.Settings;

namespace GitLineCodeLens
{
    /// <summary>
    /// Each property is a read-only static built once, so the category and rule objects that other
    /// settings point to are the same instances everywhere.
    /// </summary>
    internal static class SettingDefinitions
    {
        /// <summary>
        /// Passing null as the parent makes this the root that every other category hangs from;
        /// GenerateObserverClass = false turns off generation of an observer class for the
        /// category.
        /// </summary>
        [VisualStudioContribution]
        internal static SettingCategory GitBlameCategory { get; } = new("gitBlame", "%GitBlame.Settings.Category.DisplayName%", null)
        {
            Description = "%GitBlame.Settings.Category.Description%",
            GenerateObserverClass = false,
        };

        /// <summary>
        /// Order = 0 places the general group first among the root's children.
        /// </summary>
        [VisualStudioContribution]
        internal static SettingCategory GeneralCategory { get; } = new("general", "%GitBlame.Settings.General.DisplayName%", GitBlameCategory)
        {
            GenerateObserverClass = false,
            Order = 0,
        };

        /// <summary>
        /// Defaults to true, which also leaves IgnoreTrimWhiteSpace enabled out of the box.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Boolean UseLocalGit { get; } = new(
            "useLocalGit",
            displayName: "%GitBlame.Settings.UseLocalGit.DisplayName%",
            GeneralCategory,
            defaultValue: true)
        {
            Description = "%GitBlame.Settings.UseLocalGit.Description%",
        };

        /// <summary>
        /// The EnabledWhen rule points at UseLocalGit, declared just above; turning UseLocalGit off
        /// greys this option out while its stored value is kept.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Boolean IgnoreTrimWhiteSpace { get; } = new(
            "ignoreTrimWhiteSpace",
            displayName: "%GitBlame.Settings.IgnoreTrimWhiteSpace.DisplayName%",
            GeneralCategory,
            defaultValue: true)
        {
            Description = "%GitBlame.Settings.IgnoreTrimWhiteSpace.Description%",
            EnabledWhen = SettingRule.Equal(UseLocalGit, true),
        };

        /// <summary>
        /// Unlike most switches here, this one defaults to false and depends on no other setting.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Boolean HideUncommitInformation { get; } = new(
            "hideUncommitInformation",
            displayName: "%GitBlame.Settings.HideUncommitInformation.DisplayName%",
            GeneralCategory,
            defaultValue: false)
        {
            Description = "%GitBlame.Settings.HideUncommitInformation.Description%",
        };
        [VisualStudioContribution]
        internal static Setting.String CustomAvatarSource { get; } = new(
            "customAvatarSource",
            displayName: "%GitBlame.Settings.CustomAvatarSource.DisplayName%",
            GeneralCategory,
            defaultValue: "")
        {
            Description = "%GitBlame.Settings.CustomAvatarSource.Description%",
        };

        /// <summary>
        /// Order = 1 places inline blame second, between general and the margin group.
        /// </summary>
        [VisualStudioContribution]
        internal static SettingCategory InlineBlameCategory { get; } = new("inlineBlame", "%GitBlame.Settings.InlineBlame.DisplayName%", GitBlameCategory)
        {
            GenerateObserverClass = false,
            Order = 1,
        };

        /// <summary>
        /// The key "enable" is also used by MarginBlameEnable; the two are kept apart only because
        /// each sits under a different category.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Boolean InlineBlameEnable { get; } = new(
            "enable",
            displayName: "%GitBlame.Settings.InlineBlameEnable.DisplayName%",
            InlineBlameCategory,
            defaultValue: true)
        {
            Description = "%GitBlame.Settings.InlineBlameEnable.Description%",
        };
        /// <summary>
        /// Animation can only be toggled while inline blame itself is enabled.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Boolean InlineBlameAnimateEnable { get; } = new(
            "animateEnable",
            displayName: "%GitBlame.Settings.InlineBlameAnimateEnable.DisplayName%",
            InlineBlameCategory,
            defaultValue: true)
        {
            Description = "%GitBlame.Settings.InlineBlameAnimateEnable.Description%",
            EnabledWhen = SettingRule.Equal(InlineBlameEnable, true),
        };
        /// <summary>
        /// The default "MouseHover" must equal the value of one of the two entries; if an entry is
        /// renamed, the default has to follow it.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Enum InlineBlameTriggerMode { get; } = new(
            "triggerMode",
            displayName: "%GitBlame.Settings.InlineBlameTriggerMode.DisplayName%",
            InlineBlameCategory,
            new EnumSettingEntry[]
            {
                new EnumSettingEntry("MouseHover", "%GitBlame.Settings.InlineBlameTriggerMode.MouseHover.Description%"),
                new EnumSettingEntry("Ctrl", "%GitBlame.Settings.InlineBlameTriggerMode.Ctrl.Description%"),
            },
            defaultValue: "MouseHover")
        {
            Description = "%GitBlame.Settings.InlineBlameTriggerMode.Description%",
            EnabledWhen = SettingRule.Equal(InlineBlameEnable, true),
        };
        /// <summary>
        /// Values are limited to the range 0.0 to 1.0, and the default of 0.8 lies inside that
        /// range.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Decimal InlineBlameTextOpacity { get; } = new(
            "textOpacity",
            displayName: "%GitBlame.Settings.InlineBlameTextOpacity.DisplayName%",
            InlineBlameCategory,
            defaultValue: 0.8M)
        {
            Description = "%GitBlame.Settings.InlineBlameTextOpacity.Description%",
            Maximum = 1.0M,
            Minimum = 0.0M,
            EnabledWhen = SettingRule.Equal(InlineBlameEnable, true),
        };
        [VisualStudioContribution]
        internal static Setting.String InlineBlameTextColor { get; } = new(
            "textColor",
            displayName: "%GitBlame.Settings.InlineBlameTextColor.DisplayName%",
            InlineBlameCategory,
            defaultValue: "")
        {
            Description = "%GitBlame.Settings.InlineBlameTextColor.Description%",
            EnabledWhen = SettingRule.Equal(InlineBlameEnable, true),
        };

        /// <summary>
        /// The default combines brace tokens such as {Author} and {Age} with literal separators;
        /// the characters between tokens are plain text.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.String InlineBlameFormat { get; } = new(
            "format",
            displayName: "%GitBlame.Settings.InlineBlameFormat.DisplayName%",
            InlineBlameCategory,
            defaultValue: "{Author},{Age}・{Message|30}")
        {
            Description = "%GitBlame.Settings.InlineBlameFormat.Description%",
            EnabledWhen = SettingRule.Equal(InlineBlameEnable, true),
        };

        /// <summary>
        /// Gated on InlineBlameEnable, so the avatar switch is only editable while inline blame is
        /// on.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Boolean ShowAvatarInLine { get; } = new(
            "showAvatarInLine",
            displayName: "%GitBlame.Settings.ShowAvatarInLine.DisplayName%",
            InlineBlameCategory,
            defaultValue: true)
        {
            Description = "%GitBlame.Settings.ShowAvatarInLine.Description%",
            EnabledWhen = SettingRule.Equal(InlineBlameEnable, true),
        };
        /// <summary>
        /// The rule checks only ShowAvatarInLine, not InlineBlameEnable: with inline blame off but
        /// ShowAvatarInLine still true, this opacity stays editable.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Decimal AvatarOpacity { get; } = new(
            "avatarOpacity",
            displayName: "%GitBlame.Settings.AvatarOpacity.DisplayName%",
            InlineBlameCategory,
            defaultValue: 0.8M)
        {
            Description = "%GitBlame.Settings.AvatarOpacity.Description%",
            Maximum = 1.0M,
            Minimum = 0.0M,
            EnabledWhen = SettingRule.Equal(ShowAvatarInLine, true),
        };

        /// <summary>
        /// The property is named BlameMarginCategory, but its key is "marginBlame"; Order = 2
        /// places it third.
        /// </summary>
        [VisualStudioContribution]
        internal static SettingCategory BlameMarginCategory { get; } = new("marginBlame", "%GitBlame.Settings.MarginBlame.DisplayName%", GitBlameCategory)
        {
            GenerateObserverClass = false,
            Order = 2,
        };

        /// <summary>
        /// Has no EnabledWhen rule, so it stays editable whatever the inline settings say, and it
        /// gates MarginBlameFormat below.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.Boolean MarginBlameEnable { get; } = new(
            "enable",
            displayName: "%GitBlame.Settings.MarginBlameEnable.DisplayName%",
            BlameMarginCategory,
            defaultValue: true)
        {
            Description = "%GitBlame.Settings.MarginBlameEnable.Description%",
        };
        /// <summary>
        /// The default "{Author} ({Age})" uses the same brace tokens as the inline format but adds
        /// literal parentheses around the age.
        /// </summary>
        [VisualStudioContribution]
        internal static Setting.String MarginBlameFormat { get; } = new(
            "format",
            displayName: "%GitBlame.Settings.MarginBlameFormat.DisplayName%",
            BlameMarginCategory,
            defaultValue: "{Author} ({Age})")
        {
            Description = "%GitBlame.Settings.MarginBlameFormat.Description%",
            EnabledWhen = SettingRule.Equal(MarginBlameEnable, true),
        };

        /// <summary>
        /// Order = 3 places the GitHub group last among the root's children.
        /// </summary>
        [VisualStudioContribution]
        internal static SettingCategory GitHubCategory { get; } = new("gitHub", "%GitBlame.Settings.GitHub.DisplayName%", GitBlameCategory)
        {
            GenerateObserverClass = false,
            Order = 3,
        };

        /// <summary>
        /// A plain string setting with no EnabledWhen rule, so it is always editable.
        /// </summary>
        [VisualStudioContribution]
        internal static  Setting.String PersonalAccessToken { get; } = new(
            "personalAccessToken",
             displayName: "%GitBlame.Settings.PersonalAccessToken.DisplayName%",
             GitHubCategory,
             defaultValue: "")
        {
            Description = "%GitBlame.Settings.PersonalAccessToken.Description%",
        };
    }
}
