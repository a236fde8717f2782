/*
 * Keeps one repository object per discovered root and chooses, for each request, between the git
 * command line and LibGit2Sharp. Whether a git executable is present is checked once, lazily, by
 * the first call that needs it, and that check also sets the executable path the command-line
 * repositories run. GetRepository caches under the discovered root, Refresh resets the cached data
 * of every repository whose root equals a path, and Dispose releases the repositories that hold
 * native handles.
 */
using LibGit2Sharp;
using CalreTia.Git.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CalreTia.Git
{
    public class GitRepositoryManager : IDisposable
    {
        /// <summary>
        /// Shared instance; the public constructor still lets callers make separate managers, each
        /// with its own cache.
        /// </summary>
        private static readonly GitRepositoryManager _instance = new GitRepositoryManager();

        public static GitRepositoryManager Instance => _instance;

        private readonly SafeLazy<bool> _hasLocalGit;
        /// <summary>
        /// Keyed by the discovered root: the show-toplevel path for command-line repositories and
        /// the path LibGit2Sharp's Discover returns for the others.
        /// </summary>
        private readonly ConcurrentDictionary<string, IGitRepository> _repositories;

        public GitRepositoryManager()
        {
            _hasLocalGit = new SafeLazy<bool>(LocGitRepository.HasGit);
            _repositories = new ConcurrentDictionary<string, IGitRepository>();
        }

        /// <summary>
        /// 刷新仓库
        /// </summary>
        public void Refresh(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;

            path = path.Replace(System.IO.Path.DirectorySeparatorChar, '/');
            // LibGit2Sharp repositories are cached under their .git folder, so the root is matched
            // through each repository rather than by key.
            foreach (var repository in _repositories.Values.Where(r => r.IsRepository(path)))
            {
                repository.Refresh();
            }
        }

        /// <summary>
        /// 查找根目录
        /// </summary>
        public string Discover(string path)
        {
            try
            {
                // Ignores useGit and uses the command line whenever git was found, otherwise
                // LibGit2Sharp; any exception becomes null.
                return _hasLocalGit.Value ? LocGitRepository.Discover(path) : Repository.Discover(path);
            }
            catch
            {
                return null;
            }
        }

        public IGitRepository GetRepository(string path, bool useGit)
        {

            try
            {
                // The command line is used only when it is asked for and git is present, so useGit
                // false always takes LibGit2Sharp.
                if (useGit && _hasLocalGit.Value)
                {
                    var root = LocGitRepository.Discover(path);
                    if (root is not null)
                    {
                        // Two threads may both miss and build a repository; GetOrAdd keeps the
                        // first, and both threads return it.
                        if (!_repositories.TryGetValue(root, out var repo))
                        {
                            // Command-line repositories hold no handles, so an instance that loses
                            // the race is simply dropped.
                            repo = _repositories.GetOrAdd(root, new LocGitRepository(root));
                        }
                        return repo;
                    }
                }
                else
                {
                    var root = Repository.Discover(path);
                    if (root is not null)
                    {
                        if (!_repositories.TryGetValue(root, out var repo))
                        {
                            var created = CreateGit2Repository(root);
                            repo = _repositories.GetOrAdd(root, created);
                            // The thread that lost the race releases its native handles.
                            if (repo != created) ((IDisposable)created).Dispose();
                        }
                        return repo;
                    }
                }

            }
            catch
            {

            }
            // Reached when no root is found or when any step throws.
            return null;
        }

        private IGitRepository CreateGit2Repository(string root)
        {
            return new Git2Repository(new Repository(root));
        }

        public void Dispose()
        {
            // Of the two repository types, only Git2Repository implements IDisposable, so only
            // those are released before the cache is cleared.
            var disposables = _repositories.Values.OfType<IDisposable>();
            foreach (var d in disposables)
            {
                d.Dispose();
            }
            _repositories.Clear();
        }
    }
}
