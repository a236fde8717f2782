using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using EnvDTE;
using GitLineCodeLens.Models;
using GitLineCodeLens.Options;
using static GitLineCodeLens.Options.DialogPageProvider;
using GitLineCodeLens.Themes;
using CalreTia.Git;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;

namespace GitLineCodeLens
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(GitLineCodeLensPackage.PackageGuidString)]
    [ProvideOptionPage(typeof(General), "Git Line CodeLens", "General", 0, 0, true)]
    [ProvideAutoLoad(Microsoft.VisualStudio.Shell.Interop.UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(Microsoft.VisualStudio.Shell.Interop.UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    public sealed class GitLineCodeLensPackage : AsyncPackage
    {     
        public const string PackageGuidString = "82c25197-5a27-4e2e-a866-ea9f29bc269c";
    
        public GitLineCodeLensPackage()
        { 
            
        }

        #region 窗口生命周期

        /// <summary>
        /// Runs on the main thread because DTE, VSColorTheme and Theme.Update are used there.
        /// </summary>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {   
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            // Removing before adding keeps a repeated initialise from attaching the handler twice.
            VSColorTheme.ThemeChanged -= VSColorTheme_ThemeChanged;
            VSColorTheme.ThemeChanged += VSColorTheme_ThemeChanged;

            Utilities.Options.PropertyChanged -= PropertyChanged;
            Utilities.Options.PropertyChanged += PropertyChanged;

            // Only the first initialise creates the shared logger; later ones reuse it.
            if (Logger.Instance == null)
            {
                Logger.Instance = new Logger();
            }
            Logger.Instance?.LogInfo($"{nameof(GitLineCodeLensPackage)} {nameof(InitializeAsync)}");

            if (await GetServiceAsync(typeof(DTE)) is DTE dte)
            {
                string version = dte.Version;
                // Keeps the major number of the DTE version, so "17.8" gives 17; when it does not
                // parse, the earlier Utilities.Version stays.
                Utilities.Version = int.TryParse(version?.Split('.')?.FirstOrDefault() ?? "", out int v) ? v : Utilities.Version;
                if (dte.Application is not null)
                {
                    Utilities.VersionStr = $"{dte.Application.Name} {dte.Application.Edition}/{dte.Application.Version}";
                }
            }
            // Applies the current theme once at start, before any change event arrives.
            Theme.Update();
        }

        /// <summary>
        /// Re-themes only when the text colour option changes; every other option is ignored here.
        /// </summary>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not GeneralOptionsModel model)
            {
                return;
            }

            if (e.PropertyName != nameof(GeneralOptionsModel.TextColor))
            {
                return;
            }

            // The event may come from any thread, so this blocks until Theme.Update has run on the
            // main thread.
            JoinableTaskFactory.Run(async () => {

                await JoinableTaskFactory.SwitchToMainThreadAsync();
                Theme.Update();
            });
        }

        /// <summary>
        /// 主题改变时更新
        /// </summary>
        /// <param name="e"></param>
        private void VSColorTheme_ThemeChanged(ThemeChangedEventArgs e)
        {
            // Times the theme refresh; the scope ends after the blocking Run returns.
            using (new TimeScope()) 
            {
                JoinableTaskFactory.Run(async () => {

                    await JoinableTaskFactory.SwitchToMainThreadAsync();
                    Theme.Update();
                });
            }  
        }

        #endregion
    }
}
