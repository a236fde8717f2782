/*
 * Watches the "gitBlame" settings category and folds each update into a GitBlameSettingsSnapshot.
 */
using Microsoft.VisualStudio.Extensibility;
using Microsoft.VisualStudio.Extensibility.Settings;

namespace GitLineCodeLens.Options
{
    public sealed class GitBlameSettingsObserver : SettingCategoryObserver<GitBlameSettingsSnapshot>
    {
        public GitBlameSettingsObserver(VisualStudioExtensibility extensibility) : base(extensibility, "gitBlame")
        {
        }

        /// <summary>
        /// The first call gets null and creates a snapshot. Later calls update that same instance
        /// and return it. Each setting value is applied through Utilities.UpdateSetting.
        /// </summary>
        protected override GitBlameSettingsSnapshot HandleUpdate(GitBlameSettingsSnapshot previousSnapshot, SettingValues settingValues)
        {
            if (previousSnapshot == null)
            {
                previousSnapshot = new GitBlameSettingsSnapshot();
            }

            foreach (var item in settingValues)
            {
                Utilities.UpdateSetting(item.Value, previousSnapshot);
            }

            return previousSnapshot;
        }
    }
}
