/*
 * Answers the same repository queries by starting the git executable for each one and parsing its
 * text output. Every instance command runs with the repository root as the working directory, and
 * file queries pass a root-relative path after "--". Revisions from callers are checked against an
 * allowlist before they go into a command line. The executable path is a static value set by
 * HasGit, which GitRepositoryManager evaluates before it reaches Discover or this constructor;
 * while the value is null, commands run plain "git". Config, head and first remote URL are cached
 * lazily until Refresh.
 */
using LibGit2Sharp;
using CalreTia.Git.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CalreTia.Git
{
    internal class LocGitRepository : IGitRepository
    {
        /// <summary>
        /// Shared by all instances; while it is null, ExecuteCommand runs "git" and lets the
        /// process start find it on the search path.
        /// </summary>
        static string _gitPath;
        private readonly string _rootPath;

        private static readonly Regex _blameStart = new Regex(@"^([0-9a-z]{40})\s(\d+)\s(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches "previous &lt;sha&gt; &lt;filename&gt;", capturing the parent SHA and the file's
        /// path in that parent.
        /// </summary>
        private static readonly Regex _blamePrevious = new Regex(@"^previous ([0-9a-z]{40})\s(.+)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Allows only letters, digits and . _ / ~ ^ @ { } -, so HEAD~1 or main@{2} pass, but any
        /// value holding a space or a quote fails.
        /// </summary>
        private static readonly Regex _safeRevision = new Regex(@"^[0-9a-z._/~^@{}\-]*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private readonly SafeLazy<GitConfig> _config;
        private readonly SafeLazy<GitHead> _head;
        private readonly SafeLazy<string> _remoteUrl;

        /// <summary>
        /// Runs "where git" and reports whether it exited with 0. On success, the trimmed output
        /// becomes _gitPath only if it names an existing file. Several matches print on separate
        /// lines, fail File.Exists and leave it null.
        /// </summary>
        public static bool HasGit()
        {
            using (var process = new System.Diagnostics.Process())
            {
                process.StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "where",
                    Arguments = "git",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };

                var reader = new ProcessReader(process, Encoding.Default, false);
                string text = reader.Read();
                if (process.ExitCode == 0)
                {
                    try
                    {
                        _gitPath = text?.Trim();
                        if (!System.IO.File.Exists(_gitPath))
                        {
                            _gitPath = null;
                        }
                    }
                    catch
                    {
                        _gitPath = null;
                    }

                }
                return process.ExitCode == 0;
            }
        }

        /// <summary>
        /// GitRepositoryManager passes the root from Discover; that root is the working directory
        /// of every command and the base for relative paths.
        /// </summary>
        public LocGitRepository(string rootPath)
        {
            _rootPath = rootPath;
            _config = new SafeLazy<GitConfig>(GetConfig);
            _head = new SafeLazy<GitHead>(GetHead);
            _remoteUrl = new SafeLazy<string>(GetRemoteUrl);
        }


        /// <summary>
        /// Runs git with the given argument string and returns whether it exited with 0, together
        /// with the output read through ProcessReader. A null working directory means the process's
        /// current directory.
        /// </summary>
        public static (bool status, string text) ExecuteCommand(string command, string workingDirectory = null,
            Encoding encoding = null, bool checkBom = false)
        {

            using (var process = new System.Diagnostics.Process())
            {
                process.StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = _gitPath ?? "git",
                    Arguments = command,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = workingDirectory ?? Directory.GetCurrentDirectory()
                };

                var reader = new ProcessReader(process, encoding, checkBom);

                string text = reader.Read();

                return (process.ExitCode == 0, text);
            }
        }

        private static bool IsSafeRevision(string sha)
        {
            // Null or empty counts as safe. A leading "-" is refused so the value cannot be read
            // as an option: "--output=x" and "a b" fail, while "abc123" passes.
            return string.IsNullOrEmpty(sha) || (!sha.StartsWith("-") && _safeRevision.IsMatch(sha));
        }

        public static string Discover(string path)
        {
            // For a file path the command runs from the file's folder, because the working
            // directory must exist; the trailing newline git prints is trimmed.
            var (status, root) = ExecuteCommand("rev-parse --show-toplevel", Directory.Exists(path) ? path : Path.GetDirectoryName(path));

            return status ? root.Replace(Path.DirectorySeparatorChar, '/').TrimEnd('\r', '\n') : null;
        }

        public string GetFullname(string filePath)
        {
            // --full-name prints the path relative to the repository top. A file git does not
            // track prints nothing and gives an empty string, while a failed command gives null.
            var (status, name) = CommandFile("ls-files --full-name", filePath);
            if (status)
            {
                return name.TrimEnd();
            }
            return null;
        }

        public string RootPath => _rootPath;

        private (bool status, string text) CommandFile(string cmd, string path)
        {
            // The "--" stops git from reading the quoted path as a revision or an option.
            return ExecuteCommand(cmd + " -- \"" + Utilities.GetRelativePath(path, _rootPath) + "\"", _rootPath);
        }

        public GitFileStatus GetStatus(string path)
        {
            // The first porcelain column, the index state, is read; when it holds a space the
            // change is only in the working tree, so the second column is read instead.
            var (status, text) = CommandFile("status --ignored -M --porcelain", path);
            if (status && !string.IsNullOrWhiteSpace(text))
            {
                // Only the first status line is read. "AM" gives Added, because the index column
                // wins; " M" gives Modified; "??" gives Untracked; a clean tracked file prints
                // nothing and falls through to Unmodified.
                switch (text.Substring(text[0] == ' ' ? 1 : 0, 1))
                {
                    case "M":
                        return GitFileStatus.Modified;
                    case "A":
                        return GitFileStatus.Added;
                    case "D":
                        return GitFileStatus.Deleted;
                    case "R":
                        return GitFileStatus.Renamed;
                    case "C":
                        return GitFileStatus.Copied;
                    case "U":
                        return GitFileStatus.UpdatedButUnmerged;
                    case "?":
                        return GitFileStatus.Untracked;
                    case "!":
                        return GitFileStatus.Ignored;
                }
            }

            return GitFileStatus.Unmodified;
        }

        public List<GitLineHunk> Blame(string path, bool ignoreTrimWhiteSpace = false)
        {
            using (new TimeScope())
            {
                // -P turns off the pager, -p asks for porcelain output, and HEAD makes the blame
                // describe the file as committed, without uncommitted edits.
                var (status, text) = CommandFile("-P blame " + (ignoreTrimWhiteSpace ? "-w " : "")
                    + "-p HEAD ", path);

                if (status)
                {
                    return ParseBlame(text);
                }
            }
            return null;
        }

        public List<GitLineHunk> Blame(string path, int line, int length, string sha, bool ignoreTrimWhiteSpace = false)
        {
            if (!IsSafeRevision(sha)) return null;

            var (status, text) = CommandFile(
                $"-P blame {sha} -L {line},{line + length - 1} {(ignoreTrimWhiteSpace ? "-w " : "")}-p",
                path);
            if (status)
            {
                return ParseBlame(text);
            }

            return null;
        }

        public string GetMessage(string sha)
        {
            if (!IsSafeRevision(sha)) return null;

            // %B prints the raw message body, and --no-patch leaves out the diff.
            var (status, text) = ExecuteCommand("show --format=%B --no-patch " + sha, _rootPath);
            if (status)
            {
                return text?.TrimEnd('\n', '\r');
            }
            return null;
        }

        public string GetContent(string path, string sha, Encoding encoding = null)
        {
            if (!IsSafeRevision(sha)) return null;

            // The sha:path form reads the file as stored in that commit. Unlike
            // Git2Repository.GetContent, the text comes back with the line endings git printed.
            var (status, text) = ExecuteCommand("-P show \"" + sha + ":" + Utilities.GetRelativePath(path, _rootPath) + "\"",
                _rootPath, encoding, true);
            if (status)
            {
                return text;
            }
            return null;
        }

        public GitConfig Config => _config.Value;

        public GitHead Head => _head.Value;

        public string RemoteUrl => _remoteUrl.Value;

        public void Refresh()
        {
            _config.Reset();
            _head.Reset();
            _remoteUrl.Reset();
        }

        public GitConfig GetConfig()
        {
            // git config exits nonzero for an unset key, which leaves that field null.
            var (status, text) = ExecuteCommand("config user.name", _rootPath);
            GitConfig config = new GitConfig();
            if (status)
            {
                config.UserName = text?.TrimEnd('\n', '\r');
            }
            (status, text) = ExecuteCommand("config user.email", _rootPath);
            if (status)
            {
                config.UserEmail = text?.TrimEnd('\n', '\r');
            }
            return config;
        }

        public GitHead GetHead()
        {
            // The format prints the full hash, then lines tagged branch, author, author-mail and
            // author-date (RFC 2822 style), then the raw message, and -s suppresses the diff;
            // Utilities.ParseHead reads this layout.
            var (status, text) = ExecuteCommand("-P show --format=\"%H%nbranch %D%nauthor %an%nauthor-mail %ae%nauthor-date %aD%n%B\" -s HEAD", _rootPath);
            if (status)
            {
                return Utilities.ParseHead(text);
            }
            return null;
        }

        private string GetRemoteUrl()
        {
            var remotes = GetRemotes();
            // When the remote command fails, GetRemotes returns null, and the null-conditional
            // count turns that into the empty-string result.
            if (remotes?.Count > 0)
                return remotes.Values.FirstOrDefault();

            return string.Empty;
        }

        public Dictionary<string, string> GetRemotes()
        {
            // Lists each remote with its URLs, which Utilities.ParseRemotes turns into a
            // name-to-URL map.
            var (status, text) = ExecuteCommand("-P remote -v", _rootPath);
            if (status)
            {
                return Utilities.ParseRemotes(text);
            }
            return null;
        }

        /// <summary>
        /// Walks porcelain blame output line by line and acts only on header lines. Content lines
        /// start with a tab, so the anchored header pattern never matches them. The first header
        /// for a SHA is followed by that commit's metadata, which is read and cached here; later
        /// headers for the same SHA reuse the cached objects.
        /// </summary>
        private List<GitLineHunk> ParseBlame(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                Dictionary<string, (GitSignature Author, GitSignature Committer, GitCommit Commit, GitCommit Previous)>
                    commits = new Dictionary<string, (GitSignature, GitSignature, GitCommit, GitCommit)>();
                List<GitLineHunk> blameLines = new List<GitLineHunk>();
                using (var reader = new StringReader(text))
                {
                    while (reader.Peek() != -1)
                    {
                        string line = reader.ReadLine();

                        Match match = _blameStart.Match(line);
                        if (match.Success)
                        {
                            var sha = match.Result("$1");
                            var initLn = match.Result("$2");
                            var ln = match.Result("$3");
                            GitLineHunk blameLine = new GitLineHunk
                            {
                                InitLineNumber = int.Parse(initLn),
                                LineNumber = int.Parse(ln)
                            };

                            if (commits.TryGetValue(sha, out var value))
                            {
                                blameLine.Author = value.Author;
                                blameLine.Commit = value.Commit;
                                blameLine.Committer = value.Committer;
                                blameLine.Previous = value.Previous;
                            }
                            else
                            {
                                // Header lines are read in the fixed porcelain order: author, then
                                // committer, summary, optional previous or boundary, filename.
                                blameLine.Author = Utilities.ReadSignature(reader);
                                blameLine.Committer = Utilities.ReadSignature(reader);
                                blameLine.Commit = new GitCommit(this)
                                {
                                    SHA = sha,
                                    Summary = Utilities.LineSplit(reader.ReadLine())?.Item2,
                                };
                                var tag = reader.ReadLine();
                                match = _blamePrevious.Match(tag);
                                if (match.Success)
                                {
                                    blameLine.Previous = new GitCommit(this)
                                    {
                                        SHA = match.Result("$1"),
                                        FileName = match.Result("$2").TrimEnd('\r', '\n')
                                    };
                                    tag = reader.ReadLine();
                                }
                                // A boundary commit, such as the root, has a "boundary" line
                                // before the filename line.
                                if (tag == "boundary")
                                {
                                    tag = reader.ReadLine();
                                }

                                blameLine.Commit.FileName = Utilities.LineSplit(tag)?.Item2;
                                commits.Add(sha, (blameLine.Author, blameLine.Committer, blameLine.Commit, blameLine.Previous));
                            }

                            // Skips the tab-prefixed file content line that follows each header
                            // block.
                            reader.ReadLine();
                            blameLines.Add(blameLine);
                        }
                    }
                }
                return blameLines;
            }
            catch
            {

            }
            // Reached on any exception while parsing, such as a malformed number, which discards
            // every line parsed so far.
            return null;

        }

        public bool IsRepository(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;

            var target = path.Replace(Path.DirectorySeparatorChar, '/');

            // An exact match against the show-toplevel root, with no case distinction; a subfolder
            // of the root does not match.
            return RootPath.Equals(target, StringComparison.OrdinalIgnoreCase);
        }
    }
}
