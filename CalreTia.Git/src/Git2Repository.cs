/*
 * Answers blame, file status, file content at a commit, commit messages, HEAD, remotes and user
 * config for one repository by calling LibGit2Sharp in process. Incoming paths are turned into
 * paths relative to the working-directory root before each lookup. Both Blame overloads pass their
 * hunks to ToLineHunks, which expands them into one GitLineHunk per line and shares one set of
 * author, committer, commit and previous-commit objects per commit SHA. Config, head and first
 * remote URL are built on first read and kept until Refresh resets them, and Dispose releases the
 * wrapped Repository.
 */
using LibGit2Sharp;
using CalreTia.Git.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CalreTia.Git
{
    internal class Git2Repository : IGitRepository, IDisposable
    {
        /// <summary>
        /// Owned by this object and released in Dispose; GitRepositoryManager also disposes one of
        /// these when another thread cached its repository first.
        /// </summary>
        private readonly Repository _repo;
        private readonly string _root;
        /// <summary>
        /// These three are built by GetConfig, GetHead and GetRemoteUrl on the first read of
        /// Config, Head and RemoteUrl, and Refresh resets all of them.
        /// </summary>
        private readonly SafeLazy<GitConfig> _config;
        private readonly SafeLazy<GitHead> _head;
        private readonly SafeLazy<string> _remoteUrl;

        public Git2Repository(Repository repository)
        {
            _repo = repository;
            // The root is kept with forward slashes and no trailing one, as git prints it, so it
            // compares equal to roots normalised the same way in IsRepository.
            _root = repository.Info.WorkingDirectory.Replace(Path.DirectorySeparatorChar, '/').TrimEnd('/');
            _config = new SafeLazy<GitConfig>(GetConfig);
            _head = new SafeLazy<GitHead>(GetHead);
            _remoteUrl = new SafeLazy<string>(GetRemoteUrl);
        }

        /// <summary>
        /// Computes the root-relative path from the path and the root alone, without asking the
        /// repository whether the file is tracked.
        /// </summary>
        public string GetFullname(string path)
        {
            return Utilities.GetRelativePath(path, _root);
        }

        public List<GitLineHunk> Blame(string path, bool ignoreTrimWhiteSpace = false)
        {
            path = Utilities.GetRelativePath(path, _root);
            // Without options the blame covers the whole file, starting from HEAD.
            BlameHunkCollection hunks = _repo.Blame(path);
            return ToLineHunks(hunks);
        }

        private List<GitLineHunk> ToLineHunks(BlameHunkCollection hunks)
        {
            // An empty or null collection gives null rather than an empty list, as ParseBlame does
            // for empty output.
            if (hunks == null || !hunks.Any()) return null;

            List<GitLineHunk> blameLines = new List<GitLineHunk>();
            // Hunk line numbers are zero-based, so the end of the furthest hunk bounds the loop; a
            // hunk starting at 10 with 3 lines makes max at least 13.
            int max = hunks.Max(r => r.FinalStartLineNumber + r.LineCount);
            // Commit data is built once per SHA and reused, so every line from the same commit
            // shares the same signature and commit objects.
            Dictionary<string, (GitSignature Author, GitSignature Committer, GitCommit Commit, GitCommit Previous)> commits = new Dictionary<string, (GitSignature, GitSignature, GitCommit, GitCommit)>();
            for (int i = 0; i < max; i++)
            {
                // Each zero-based line index is matched to the hunk covering it; an index that no
                // hunk covers adds no entry.
                BlameHunk hunk = hunks.FirstOrDefault(r => r.ContainsLine(i));
                if (hunk != null)
                {
                    string sha = hunk.InitialCommit.Sha;
                    // Example: a hunk with FinalStartLineNumber 10 and InitialStartLineNumber 4,
                    // at i = 11, gives LineNumber 12 and InitLineNumber 11 - 10 + 4 + 1 = 6, both
                    // one-based.
                    GitLineHunk blameLine = new GitLineHunk()
                    {
                        LineNumber = i + 1,
                        InitLineNumber = i - hunk.FinalStartLineNumber + hunk.InitialStartLineNumber + 1,
                    };
                    if (commits.TryGetValue(sha, out var value))
                    {
                        blameLine.Committer = value.Committer;
                        blameLine.Commit = value.Commit;
                        blameLine.Author = value.Author;
                        blameLine.Previous = value.Previous;
                    }
                    else
                    {
                        blameLine.Author = new GitSignature
                        {
                            Email = hunk.InitialSignature.Email,
                            Name = hunk.InitialSignature.Name,
                            When = hunk.InitialSignature.When
                        };
                        blameLine.Committer = new GitSignature
                        {
                            Email = hunk.FinalSignature.Email,
                            Name = hunk.FinalSignature.Name,
                            When = hunk.FinalSignature.When
                        };
                        blameLine.Commit = new GitCommit(this)
                        {
                            FileName = hunk.InitialPath,
                            SHA = sha,
                            Summary = hunk.InitialCommit.MessageShort,
                        };
                        // Previous names the first parent that still holds the file, under its
                        // path before any rename; it stays null for a root commit or when no
                        // parent has the file.
                        var parent = GetParentCommit(hunk.InitialCommit, hunk.InitialPath);
                        if (parent.HasValue && parent.Value.Commit.Sha != sha)
                        {
                            blameLine.Previous = new GitCommit(this)
                            {
                                FileName = parent.Value.Path,
                                SHA = parent.Value.Commit.Sha
                            };
                        }

                        commits.Add(sha, (blameLine.Author, blameLine.Committer, blameLine.Commit, blameLine.Previous));
                    }

                    blameLines.Add(blameLine);
                }
            }
            return blameLines;
        }

        /// <summary>
        /// Tries the parents in order. For each one, a tree diff from parent to commit looks for a
        /// rename whose new path is this file, and if one is found the old path is used instead.
        /// The first parent whose tree holds the file at that path is returned with the path it was
        /// found under; otherwise the result is null. Each parent tried costs a full tree diff.
        /// </summary>
        private (Commit Commit, string Path)? GetParentCommit(Commit commit, string path)
        {
            path = Utilities.GetRelativePath(path, _root);
            if (commit is not null)
            {
                var parents = commit.Parents;
                foreach (var parent in parents)
                {
                    var fileName = path;
                    var rename = _repo.Diff.Compare<TreeChanges>(parent.Tree, commit.Tree).Renamed.FirstOrDefault(r => r.Path == path);
                    if (rename is not null)
                    {
                        fileName = rename.OldPath;
                    }
                    if (parent[fileName] is not null)
                    {
                        return (parent, fileName);
                    }
                }
            }
            return null;
        }

        public List<GitLineHunk> Blame(string path, int line, int length, string sha, bool ignoreTrimWhiteSpace = false)
        {
            path = Utilities.GetRelativePath(path, _root);
            BlameHunkCollection hunks = _repo.Blame(path, new BlameOptions
            {
                MaxLine = line + length - 1,
                MinLine = line,
                StartingAt = sha
            });
            return ToLineHunks(hunks);
        }

        public void Dispose()
        {
            _repo?.Dispose();
        }

        public string GetContent(string path, string sha, Encoding encoding = null)
        {
            path = Utilities.GetRelativePath(path, _root);
            var commit = _repo.Lookup<Commit>(sha);
            if (commit is not null)
            {
                // Null comes back when the commit is not found, when the path is missing from it,
                // or when the path names a tree instead of a file.
                if (commit[path]?.Target is Blob blob)
                {
                    var content = encoding is null ? blob.GetContentText() : blob.GetContentText(encoding);
                    // Line endings are turned into \n and one \n is appended. A null text still
                    // yields "\n", because string concatenation treats null as empty.
                    return content?.Replace("\r\n", "\n") + "\n";
                }
            }
            return null;
        }

        public string RootPath => _root;

        public GitConfig Config => _config.Value;

        public GitHead Head => _head.Value;

        public string RemoteUrl => _remoteUrl.Value;

        /// <summary>
        /// Reads the branch tip; null when HEAD has no commit yet, as with the command line.
        /// </summary>
        public GitHead GetHead()
        {
            if (_repo.Head.Tip is null) return null;
            return new GitHead
            {
                Author = new GitSignature()
                {
                    Email = _repo.Head.Tip.Author.Email,
                    Name = _repo.Head.Tip.Author.Name,
                    When = _repo.Head.Tip.Author.When
                },
                BranchName = _repo.Head.FriendlyName,
                CommitSHA = _repo.Head.Tip.Sha,
                Message = _repo.Head.Tip.Message
            };
        }

        public Dictionary<string, string> GetRemotes()
        {
            Dictionary<string, string> remotes = new Dictionary<string, string>();
            // Keyed by remote name, so each remote appears once, with its fetch URL.
            foreach (var remote in _repo.Network?.Remotes)
            {
                remotes[remote.Name] = remote.Url;
            }

            return remotes;
        }

        public string GetMessage(string sha)
        {
            var commit = _repo.Lookup<Commit>(sha);
            if (commit is not null)
            {
                return commit.Message;
            }
            return null;
        }

        public GitFileStatus GetStatus(string path)
        {
            path = Utilities.GetRelativePath(path, _root);
            // Ignored paths are answered before the status query, so an ignored file never reaches
            // RetrieveStatus.
            if (_repo.Ignore.IsPathIgnored(path))
            {
                return GitFileStatus.Ignored;
            }
            try
            {
                FileStatus fileStatus = _repo.RetrieveStatus(path);
                // Combined flags fall to the default, where a change staged and then edited
                // again still counts as Modified.
                switch (fileStatus)
                {
                    case FileStatus.Nonexistent:
                        return GitFileStatus.Deleted;
                    case FileStatus.Unaltered:
                        return GitFileStatus.Unmodified;
                    case FileStatus.NewInIndex:
                        return GitFileStatus.Added;
                    case FileStatus.ModifiedInIndex:
                        return GitFileStatus.Modified;
                    case FileStatus.DeletedFromIndex:
                        return GitFileStatus.Deleted;
                    case FileStatus.RenamedInIndex:
                        return GitFileStatus.Renamed;
                    case FileStatus.NewInWorkdir:
                        return GitFileStatus.Untracked;
                    case FileStatus.ModifiedInWorkdir:
                        return GitFileStatus.Modified;
                    case FileStatus.DeletedFromWorkdir:
                        return GitFileStatus.Deleted;
                    case FileStatus.RenamedInWorkdir:
                        return GitFileStatus.Renamed;
                    case FileStatus.Ignored:
                        return GitFileStatus.Ignored;
                    default:
                        // A combination with neither modified bit, such as NewInIndex with
                        // DeletedFromWorkdir, ends as Unmodified.
                        return (fileStatus & (FileStatus.ModifiedInIndex | FileStatus.ModifiedInWorkdir)) != 0
                            ? GitFileStatus.Modified : GitFileStatus.Unmodified;
                }
            }
            catch
            {
                // Any exception from the status query is reported as Unmodified rather than passed
                // to the caller.
                return GitFileStatus.Unmodified;
            }
        }

        /// <summary>
        /// Each key is read from the repository's config; an unset key leaves its field null.
        /// </summary>
        public GitConfig GetConfig()
        {
            return new GitConfig
            {
                UserEmail = _repo.Config?.Get<string>("user.email")?.Value,
                UserName = _repo.Config?.Get<string>("user.name")?.Value
            };
        }

        private string GetRemoteUrl()
        {
            var remotes = GetRemotes();
            // Uses the first value the dictionary enumerates; with no remotes the result is an
            // empty string, not null.
            if (remotes?.Count > 0)
                return remotes.Values.FirstOrDefault();

            return string.Empty;
        }

        /// <summary>
        /// Resets the cached config, head and remote URL so that later reads build them again from
        /// the repository.
        /// </summary>
        public void Refresh()
        {
            _config.Reset();
            _head.Reset();
            _remoteUrl.Reset();
        }

        /// <summary>
        /// An exact root match with no case distinction: "C:\Src\App" becomes "C:/Src/App" and
        /// equals a root of "c:/src/app". A subfolder of the root does not match.
        /// </summary>
        public bool IsRepository(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;

            var target = path.Replace(Path.DirectorySeparatorChar, '/');

            return RootPath.Equals(target, StringComparison.OrdinalIgnoreCase);
        }
    }
}
