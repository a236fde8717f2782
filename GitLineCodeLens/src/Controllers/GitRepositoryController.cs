using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalreTia.Git;
using CalreTia.Git.Core;
using GitLineCodeLens.Extensions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;

namespace GitLineCodeLens.Controllers
{
    /// <summary>
    /// Keeps one GitRepository per view, watches each repository's .git folder and opens diffs and
    /// commits in Visual Studio.
    /// </summary>
    internal class GitRepositoryController
    {
        /// <summary>
        /// Changes on disk come in bursts (a commit writes many files), so they are merged into one
        /// refresh this long after the last of them.
        /// </summary>
        private const int RefreshDelay = 500;

        /// <summary>
        /// One watcher per repository root, kept for the session; the timer debounces its events.
        /// </summary>
        private readonly ConcurrentDictionary<string, (FileSystemWatcher Watcher, Timer Timer)> _watchers =
            new ConcurrentDictionary<string, (FileSystemWatcher, Timer)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Raised on the main thread with a repository's root after that repository changed on disk.
        /// </summary>
        public event EventHandler<string> Refresh;

        public GitRepository GetRepository(IWpfTextView view)
        {
            return view.Properties.GetOrCreateSingletonProperty(typeof(GitRepository), () => CreateRepository(view));
        }

        private GitRepository CreateRepository(IWpfTextView view)
        {
            var repository = new GitRepository(view);
            void Closed(object sender, EventArgs e)
            {
                view.Closed -= Closed;
                view.Properties.RemoveProperty(typeof(GitRepository));
                repository.Dispose();
            }
            view.Closed += Closed;

            var filePath = view.GetTextDocument()?.FilePath;
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // Finding the root runs git, so it stays off the main thread.
                _ = Task.Run(() => Watch(GitRepositoryManager.Instance.GetRepository(filePath, Utilities.Options.UseLocalGit)?.RootPath));
            }
            return repository;
        }

        private void Watch(string root)
        {
            var gitFolder = root is null ? null : Path.Combine(root, ".git");
            if (gitFolder is null || !Directory.Exists(gitFolder) || _watchers.ContainsKey(root))
                return;

            var timer = new Timer(_ => OnRepositoryChanged(root));
            var watcher = new FileSystemWatcher(gitFolder)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
            };
            void Changed(object sender, FileSystemEventArgs e) => timer.Change(RefreshDelay, Timeout.Infinite);
            watcher.Changed += Changed;
            watcher.Created += Changed;
            watcher.Deleted += Changed;
            watcher.Renamed += (sender, e) => Changed(sender, e);
            if (_watchers.TryAdd(root, (watcher, timer)))
            {
                watcher.EnableRaisingEvents = true;
            }
            else
            {
                watcher.Dispose();
                timer.Dispose();
            }
        }

        private void OnRepositoryChanged(string root)
        {
            GitRepositoryManager.Instance.Refresh(root);
            Utilities.RunTask(async () =>
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                Refresh?.Invoke(this, root);
            });
        }

        /// <summary>
        /// Opens Visual Studio's diff window between the file before the hunk's commit and at it.
        /// </summary>
        public void ViewDiff(GitLineHunk hunk, string path, IGitRepository repo, Encoding encoding)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (hunk?.Commit is null || repo is null)
                return;

            var name = Path.GetFileName(path);
            var previous = hunk.Previous;
            var left = previous is null ? "" : repo.GetContent(previous.FileName, previous.SHA, encoding) ?? "";
            var right = repo.GetContent(hunk.Commit.FileName ?? path, hunk.Commit.SHA, encoding) ?? "";
            var leftId = previous is null ? "empty" : ShortId(previous.SHA);
            var rightId = ShortId(hunk.Commit.SHA);
            var leftFile = WriteFile($"{leftId}_{name}", left, encoding);
            var rightFile = WriteFile($"{rightId}_{name}", right, encoding);

            if (Package.GetGlobalService(typeof(SVsDifferenceService)) is IVsDifferenceService service)
            {
                service.OpenComparisonWindow2(leftFile, rightFile, $"{name} ({leftId} - {rightId})", path,
                    $"{previous?.FileName ?? name} {leftId}", $"{hunk.Commit.FileName ?? name} {rightId}", null, null,
                    (uint)(__VSDIFFSERVICEOPTIONS.VSDIFFOPT_LeftFileIsTemporary | __VSDIFFSERVICEOPTIONS.VSDIFFOPT_RightFileIsTemporary));
            }
        }

        /// <summary>
        /// Shows what "git show" prints for the commit, read-only, in an editor window titled with
        /// the branch and the short id.
        /// </summary>
        public void ViewCommitDetails(string rootPath, string branchName, string id)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (string.IsNullOrWhiteSpace(rootPath) || string.IsNullOrWhiteSpace(id))
                return;

            string text;
            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo("git", "-P show --no-color " + id)
                {
                    WorkingDirectory = rootPath,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8,
                };
                process.Start();
                text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            var file = WriteFile(ShortId(id) + ".diff", text, Encoding.UTF8);
            File.SetAttributes(file, FileAttributes.ReadOnly);
            VsShellUtilities.OpenDocument(ServiceProvider.GlobalProvider, file, Guid.Empty, out _, out _, out IVsWindowFrame frame);
            frame?.SetProperty((int)__VSFPROPID.VSFPROPID_OwnerCaption, $"{branchName} {ShortId(id)}");
        }

        private static string ShortId(string sha) => sha?.Length > 7 ? sha.Substring(0, 7) : sha;

        private static string WriteFile(string fileName, string text, Encoding encoding)
        {
            var file = Utilities.GetPath(fileName);
            if (File.Exists(file))
                File.SetAttributes(file, FileAttributes.Normal);
            File.WriteAllText(file, text, encoding ?? Encoding.UTF8);
            return file;
        }
    }
}
