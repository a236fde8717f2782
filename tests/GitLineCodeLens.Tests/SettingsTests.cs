/*
 * Tests how settings become options. Utilities.UpdateSetting copies each SettingValue into the
 * snapshot property matching its setting. GitBlameOptions.FromSettings turns a snapshot into
 * options, converting decimal opacities to double, parsing the trigger mode text and tying
 * whitespace ignoring to local git. Snapshot fills all fifteen settings through UpdateSetting, so
 * each test starts from a complete snapshot.
 */
using System.Reflection;
using GitLineCodeLens.Enums;
using GitLineCodeLens.Options;
using Microsoft.VisualStudio.Extensibility.Settings;
using Xunit;

namespace GitLineCodeLens.Tests;

/// <summary>
/// The settings job: setting values land in the snapshot, and the snapshot becomes the options.
/// </summary>
public class SettingsTests
{
    // The SDK makes setting values itself; its constructor (identifier, value) is not public.
    private static SettingValue<T> Value<T>(string fullId, T value) =>
        (SettingValue<T>)typeof(SettingValue<T>)
            .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, [typeof(string), typeof(T)])!
            .Invoke([fullId, value]);

    /// <summary>
    /// Every setting is given a value, and only three inputs vary per test, so each test sees a
    /// full snapshot.
    /// </summary>
    private static GitBlameSettingsSnapshot Snapshot(bool useLocalGit, bool ignoreTrimWhiteSpace, string triggerMode)
    {
        var snapshot = new GitBlameSettingsSnapshot();
        // T is inferred from the argument, so 0.25M makes a SettingValue<decimal> and text a
        // SettingValue<string>.
        void Update<T>(string fullId, T value) => Utilities.UpdateSetting(Value(fullId, value), snapshot);
        Update(SettingDefinitions.UseLocalGit.FullId, useLocalGit);
        Update(SettingDefinitions.IgnoreTrimWhiteSpace.FullId, ignoreTrimWhiteSpace);
        Update(SettingDefinitions.HideUncommitInformation.FullId, true);
        Update(SettingDefinitions.CustomAvatarSource.FullId, "https://avatars.example/{Email}");
        Update(SettingDefinitions.InlineBlameEnable.FullId, true);
        Update(SettingDefinitions.InlineBlameAnimateEnable.FullId, false);
        Update(SettingDefinitions.InlineBlameTriggerMode.FullId, triggerMode);
        // Opacity settings hold decimals; FromSettings later turns them into doubles.
        Update(SettingDefinitions.InlineBlameTextOpacity.FullId, 0.25M);
        Update(SettingDefinitions.InlineBlameTextColor.FullId, "#FF8000");
        Update(SettingDefinitions.InlineBlameFormat.FullId, "{Author} {Age}");
        Update(SettingDefinitions.ShowAvatarInLine.FullId, true);
        Update(SettingDefinitions.AvatarOpacity.FullId, 0.5M);
        Update(SettingDefinitions.MarginBlameEnable.FullId, false);
        Update(SettingDefinitions.MarginBlameFormat.FullId, "{Author}");
        Update(SettingDefinitions.PersonalAccessToken.FullId, "token");
        return snapshot;
    }

    [Fact]
    public void UpdateSetting_PutsEachSettingIntoTheSnapshotPropertyOfItsName()
    {
        var snapshot = Snapshot(true, true, "Ctrl");

        // The identifier tells which setting a property was given, so two swapped lines fail too.
        void Landed<T>(Setting setting, SettingValue<T> property, T expected)
        {
            // A property left null fails here as an identifier mismatch before property.Value is
            // read.
            Assert.Equal(setting.FullId, property?.SettingIdentifier);
            Assert.Equal(expected, property.Value);
        }
        Landed(SettingDefinitions.UseLocalGit, snapshot.UseLocalGit, true);
        Landed(SettingDefinitions.IgnoreTrimWhiteSpace, snapshot.IgnoreTrimWhiteSpace, true);
        Landed(SettingDefinitions.HideUncommitInformation, snapshot.HideUncommitInformation, true);
        Landed(SettingDefinitions.CustomAvatarSource, snapshot.CustomAvatarSource, "https://avatars.example/{Email}");
        Landed(SettingDefinitions.InlineBlameEnable, snapshot.InlineBlameEnable, true);
        Landed(SettingDefinitions.InlineBlameAnimateEnable, snapshot.InlineBlameAnimateEnable, false);
        Landed(SettingDefinitions.InlineBlameTriggerMode, snapshot.InlineBlameTriggerMode, "Ctrl");
        Landed(SettingDefinitions.InlineBlameTextOpacity, snapshot.InlineBlameTextOpacity, 0.25M);
        Landed(SettingDefinitions.InlineBlameTextColor, snapshot.InlineBlameTextColor, "#FF8000");
        Landed(SettingDefinitions.InlineBlameFormat, snapshot.InlineBlameFormat, "{Author} {Age}");
        Landed(SettingDefinitions.ShowAvatarInLine, snapshot.ShowAvatarInLine, true);
        Landed(SettingDefinitions.AvatarOpacity, snapshot.AvatarOpacity, 0.5M);
        Landed(SettingDefinitions.MarginBlameEnable, snapshot.MarginBlameEnable, false);
        Landed(SettingDefinitions.MarginBlameFormat, snapshot.MarginBlameFormat, "{Author}");
        Landed(SettingDefinitions.PersonalAccessToken, snapshot.PersonalAccessToken, "token");
    }

    [Fact]
    public void FromSettings_ConvertsOpacitiesAndTriggerMode()
    {
        // One options object is reused across calls, so later asserts also show that values are
        // overwritten rather than kept from the earlier snapshot.
        var options = new GitBlameOptions();

        options.FromSettings(Snapshot(true, true, "MouseHover"));
        // 0.25M converts exactly to the double 0.25.
        Assert.Equal(0.25, options.InlineBlameTextOpacity);
        Assert.Equal(0.5, options.AvatarOpacity);
        Assert.Equal(TriggerMode.MouseHover, options.InlineBlameTriggerMode);

        options.FromSettings(Snapshot(true, true, "Hover"));
        // "Hover" is not a trigger mode name, and the result is Ctrl rather than the MouseHover
        // from the previous call.
        Assert.Equal(TriggerMode.Ctrl, options.InlineBlameTriggerMode);
    }

    [Fact]
    public void FromSettings_IgnoresTrimWhiteSpaceOnlyWithLocalGit()
    {
        var options = new GitBlameOptions();

        options.FromSettings(Snapshot(true, true, "Ctrl"));
        Assert.True(options.IgnoreTrimWhiteSpace);

        // With local git off, the whitespace flag reads false even though its setting is true.
        options.FromSettings(Snapshot(false, true, "Ctrl"));
        Assert.False(options.UseLocalGit);
        Assert.False(options.IgnoreTrimWhiteSpace);
    }
}
