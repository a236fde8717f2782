/*
 * Starts the extension inside the Visual Studio process once a solution exists, and keeps the
 * shared Utilities.Options object in step with the extension's settings. On initialization it
 * reads a settings snapshot, applies it on the main thread, and copies values from an older
 * per-user settings collection into the new settings before deleting that collection. It then
 * records the avatar cache folder and the host version, and refreshes the theme. Later settings
 * changes, text-color option changes and color theme changes each switch to the main thread and
 * then reapply the options or call Theme.Update.
 */
using EnvDTE;
using GitLineCodeLens.Enums;
using GitLineCodeLens.Options;
using GitLineCodeLens.Themes;
using CalreTia.Git;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.VisualStudio.Extensibility;
using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using static GitLineCodeLens.Utilities;
namespace GitLineCodeLens
{
    /// <summary>
    /// Extension entry point to control the lifetime of your extension.
    /// </summary>
    [VisualStudioContribution]
    public class ExtensionEntrypoint : Extension
    {
        /// <inheritdoc/>
        public override ExtensionConfiguration ExtensionConfiguration { get; } = new()
        {
            RequiresInProcessHosting = true,
            LoadedWhen =
                    ActivationConstraint.SolutionState(SolutionState.FullyLoaded) |
                    ActivationConstraint.SolutionState(SolutionState.Exists)
        };

        /// <inheritdoc />
        protected override void InitializeServices(IServiceCollection serviceCollection)
        {
            // TryAddSingleton registers the observer only if no registration exists yet, so every
            // resolution returns one instance and the Changed subscription made later sees all
            // notifications.
            serviceCollection.TryAddSingleton<GitBlameSettingsObserver>();
            base.InitializeServices(serviceCollection);
        }
        /// <inheritdoc />
        protected override async Task OnInitializedAsync(VisualStudioExtensibility extensibility, CancellationToken cancellationToken)
        {
            // Settings are applied before base initialization runs, so anything the base class
            // starts already sees the loaded options.
            await LoadSettingsAsync(extensibility, cancellationToken);
            await base.OnInitializedAsync(extensibility, cancellationToken);
        }

        /// <summary>
        /// Name of the older per-user settings collection. Its presence means values have not yet
        /// been moved into the new settings.
        /// </summary>
        private const string CollectionName = "GitCodeLensShow.Options.GeneralOptions";

        private async Task LoadSettingsAsync(VisualStudioExtensibility extensibility, CancellationToken cancellationToken)
        {
            var observer = this.ServiceProvider.GetService<GitBlameSettingsObserver>()!;
            // Subscribing before taking the snapshot means a change made after the read still
            // arrives through SettingChangedAsync.
            observer.Changed += this.SettingChangedAsync;
            var snapshot = await observer.GetSnapshotAsync(cancellationToken);
            // The options object and the shell services below are used on the UI thread. The
            // method stays on the main thread from here to its end.
            await this.ServiceProvider.GetService<JoinableTaskFactory>()!.SwitchToMainThreadAsync(cancellationToken);
            Utilities.Options.FromSettings(snapshot);
            // Subscribed after the initial FromSettings, so applying the first snapshot does not
            // trigger the text-color handler.
            Utilities.Options.PropertyChanged += this.OptionsPropertyChanged;
            var srv = this.ServiceProvider.GetService<IAsyncServiceProvider2>();
            if (await srv!.GetServiceAsync(typeof(SVsSettingsManager)) is IVsSettingsManager vsSettingsManager)
            {
                var shellSettingsManager = new Microsoft.VisualStudio.Shell.Settings.ShellSettingsManager(vsSettingsManager);
                // Avatar images are cached under the local-settings application data folder, in an
                // "AvatarCache" subfolder.
                AvatarCachePath = Path.Combine(shellSettingsManager.GetApplicationDataFolder(ApplicationDataFolder.LocalSettings), "AvatarCache");
                var settingsStore = shellSettingsManager.GetWritableSettingsStore(SettingsScope.UserSettings);
                // The move into the new settings runs only while the old collection exists.
                // Deleting it afterwards stops the move from repeating on later loads.
                if (settingsStore.CollectionExists(CollectionName))
                {
                    // Load
                    var data = await GeneralOptions.GetLiveInstanceAsync();
                    using (var client = Microsoft.VisualStudio.Extensibility.ExtensibilityPoints.Settings(extensibility))
                    {
                        // Only values that differ between the snapshot and the old options are
                        // written, all in one batch. If nothing differs, the batch is empty.
                        await client.WriteAsync(batch =>
                        {
                            // The snapshot stores opacity as decimal and the old options as
                            // double, so each side is cast to compare and to write.
                            if ((double)snapshot.AvatarOpacity.Value != data.AvatarOpacity)
                            {
                                batch.WriteSetting(SettingDefinitions.AvatarOpacity, (decimal)data.AvatarOpacity);
                            }
                            if (snapshot.CustomAvatarSource.Value != data.CustomAvatarSource)
                            {
                                batch.WriteSetting(SettingDefinitions.CustomAvatarSource, data.CustomAvatarSource);
                            }
                            if (snapshot.HideUncommitInformation.Value != data.UncommitHide)
                            {
                                batch.WriteSetting(SettingDefinitions.HideUncommitInformation, data.UncommitHide);
                            }
                            if (snapshot.IgnoreTrimWhiteSpace.Value != data.IgnoreTrimWhiteSpace)
                            {
                                batch.WriteSetting(SettingDefinitions.IgnoreTrimWhiteSpace, data.IgnoreTrimWhiteSpace);
                            }
                            if (snapshot.InlineBlameAnimateEnable.Value != data.FloatingDisplayAnimate)
                            {
                                batch.WriteSetting(SettingDefinitions.InlineBlameAnimateEnable, data.FloatingDisplayAnimate);
                            }

                            if (snapshot.InlineBlameEnable.Value != data.FloatingDisplay)
                            {
                                batch.WriteSetting(SettingDefinitions.InlineBlameEnable, data.FloatingDisplay);
                            }
                            if (snapshot.InlineBlameFormat.Value != data.Format)
                            {
                                batch.WriteSetting(SettingDefinitions.InlineBlameFormat, data.Format);
                            }
                            // Rebuilds the old A, R, G and B channels as a WPF Color so it can be
                            // compared with the snapshot's parsed hex string. A null old color
                            // stays null.
                            Color? color = data.TextColor is null ? null : Color.FromArgb(data.TextColor.Value.A, data.TextColor.Value.R, data.TextColor.Value.G, data.TextColor.Value.B);
                            if (FromHexColor(snapshot.InlineBlameTextColor.Value) != color)
                            {
                                // Color.ToString gives an "#AARRGGBB" string. A null Color? gives
                                // an empty string, which is what gets written in that case.
                                batch.WriteSetting(SettingDefinitions.InlineBlameTextColor, color.ToString());
                            }
                            if (snapshot.InlineBlameTextOpacity.Value != (decimal)data.FloatingTextOpacity)
                            {
                                batch.WriteSetting(SettingDefinitions.InlineBlameTextOpacity, (decimal)data.FloatingTextOpacity);
                            }
                            // The old true/false ShowDetail maps to a trigger mode name: true
                            // becomes MouseHover and false becomes Ctrl.
                            if (snapshot.InlineBlameTriggerMode.Value != (data.ShowDetail ? nameof(TriggerMode.MouseHover) : nameof(TriggerMode.Ctrl)))
                            {
                                batch.WriteSetting(SettingDefinitions.InlineBlameTriggerMode, data.ShowDetail ? nameof(TriggerMode.MouseHover) : nameof(TriggerMode.Ctrl));
                            }
                            if (snapshot.MarginBlameEnable.Value != data.ButtomSideDisplay)
                            {
                                batch.WriteSetting(SettingDefinitions.MarginBlameEnable, data.ButtomSideDisplay);
                            }
                            if (snapshot.MarginBlameFormat.Value != data.ButtomFormat)
                            {
                                batch.WriteSetting(SettingDefinitions.MarginBlameFormat, data.ButtomFormat);
                            }
                            if (snapshot.PersonalAccessToken.Value != data.PersonalAccessTokens)
                            {
                                batch.WriteSetting(SettingDefinitions.PersonalAccessToken, data.PersonalAccessTokens);
                            }
                            if (snapshot.ShowAvatarInLine.Value != data.ShowAvatarInLine)
                            {
                                batch.WriteSetting(SettingDefinitions.ShowAvatarInLine, data.ShowAvatarInLine);
                            }
                            if (snapshot.UseLocalGit.Value != data.UseGit)
                            {
                                batch.WriteSetting(SettingDefinitions.UseLocalGit, data.UseGit);
                            }
                        }, "from old", cancellationToken);
                    }
                    // Runs only after WriteAsync completes. If the write throws, the collection
                    // remains and the move is tried again on the next load.
                    settingsStore.DeleteCollection(CollectionName);
                }
            }
            // Theme changes from Visual Studio are routed to VSColorTheme_ThemeChanged, which
            // calls Theme.Update.
            Microsoft.VisualStudio.PlatformUI.VSColorTheme.ThemeChanged += this.VSColorTheme_ThemeChanged;

            if (await srv!.GetServiceAsync(typeof(DTE)) is DTE dte)
            {
                var version = dte.Version;
                // Takes the major part of the DTE version, so "17.0" gives 17. A null or
                // non-numeric version leaves Utilities.Version unchanged.
                if (int.TryParse(version?.Split('.').FirstOrDefault() ?? "", out var v))
                {
                    Utilities.Version = v;
                }
                if (dte.Application is not null)
                {
                    // Builds a string of the form "Name Edition/Version" from the DTE application
                    // object. It is skipped when that object is null.
                    Utilities.VersionStr = $"{dte.Application.Name} {dte.Application.Edition}/{dte.Application.Version}";
                }
            }
            // Called last, after the options, paths and version are set, so the theme is built
            // from the loaded state.
            Theme.Update();
            return;
        }

        private async Task SettingChangedAsync(GitBlameSettingsSnapshot snapshot)
        {
            // Observer notifications may arrive off the UI thread. FromSettings is applied only
            // after switching to the main thread.
            await this.ServiceProvider.GetService<JoinableTaskFactory>()!.SwitchToMainThreadAsync();
            Utilities.Options.FromSettings(snapshot);
        }
        private void OptionsPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the inline text color, raised by a GitBlameOptions instance,
            // rebuilds the theme. Other property changes are ignored.
            if (sender is GitBlameOptions _ && e.PropertyName == nameof(GitBlameOptions.InlineBlameTextColor))
            {
                var joinableTaskFactory = this.ServiceProvider.GetService<JoinableTaskFactory>();
                // Run blocks the calling thread until the switch and Theme.Update finish, so the
                // theme is current when the handler returns.
                joinableTaskFactory!.Run(async () => {  await joinableTaskFactory.SwitchToMainThreadAsync(); Theme.Update(); });
            }
        }

        private void VSColorTheme_ThemeChanged(Microsoft.VisualStudio.PlatformUI.ThemeChangedEventArgs e)
        {
            // The TimeScope is disposed when the handler returns, so its lifetime covers the whole
            // blocking theme update.
            using var scope = new TimeScope();
            var joinableTaskFactory = this.ServiceProvider.GetService<JoinableTaskFactory>();
            joinableTaskFactory!.Run(async () => { await joinableTaskFactory.SwitchToMainThreadAsync(); Theme.Update(); });
        }
    }


}
