/*
 * Keeps, for one text view, the git state of the open file and maps editor lines to blame data.
 * The values form a lazy chain built from getters in the constructor: document, then repository,
 * then git path, then file status, then HEAD content and blame hunks, then a line diff from HEAD
 * to the live buffer. Events reset parts of that chain so later reads rebuild them: renames,
 * reloads from disk, buffer edits, option changes and repository refreshes. GetLineBlameAsync maps
 * a buffer line through the diff to a HEAD line and its hunk. GetOldContentAsync traces a hunk's
 * lines into the previous commit through line, word and character diffs.
 */
using GitLineCodeLens.Extensions;
using CalreTia.Git;
using CalreTia.Git.Core;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Differencing;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GitLineCodeLens
{
    /// <summary>
    /// One instance serves one IWpfTextView. It subscribes to document, buffer, option and
    /// repository events, and Dispose removes those subscriptions.
    /// </summary>
    internal class GitRepository : IDisposable
    {
        private readonly IWpfTextView _view;
        private readonly SafeLazy<IGitRepository> _safeRepo;
        private readonly SafeLazy<ITextDocument> _document;
        private readonly SafeLazy<string> _gitFilePath;
        /// <summary>
        /// Text of the file at the HEAD commit, used as the left side of _currentChanges.
        /// </summary>
        private readonly SafeLazy<string> _tip;
        /// <summary>
        /// Blame of the committed file; GetLineHunk treats each hunk's LineNumber as 1-based.
        /// </summary>
        private readonly SafeLazy<List<GitLineHunk>> _blameHunks;
        private readonly SafeLazy<ITextDifferencingService> _textDifferencing;
        /// <summary>
        /// Line diff with the HEAD text on the left and the current buffer on the right, so
        /// MatchSequence pairs HEAD line indices with buffer line indices.
        /// </summary>
        private readonly SafeLazy<IHierarchicalDifferenceCollection> _currentChanges;
        private readonly SafeLazy<GitFileStatus> _fileStatus;
        private bool _disposed;

        /// <summary>
        /// The document's encoding is used when reading committed content, so old and new text
        /// decode the same way.
        /// </summary>
        private Encoding Encoding => _document?.Value?.Encoding;

        private IGitRepository Repo => _safeRepo?.Value;

        public ITextDifferencingService TextDifferencingService => _textDifferencing.Value;

        private string GetTip()
        {
            // Reads HEAD content only when the status check passes; otherwise null, which
            // GetCurrentChanges turns into an empty old text.
            if (_fileStatus.IsOk())
            {
                return Repo.GetContent(_gitFilePath.Value, Repo.Head.CommitSHA, Encoding);
            }
            return null;
        }

        private List<GitLineHunk> GetBlameHunks()
        {
            try
            {
                // Any exception from the status check or the blame leaves null, and GetLineHunk
                // then returns null for every line.
                if (_fileStatus.IsOk())
                {
                    return Repo.Blame(_gitFilePath.Value, Utilities.Options.IgnoreTrimWhiteSpace);
                }
            }
            catch (Exception) { }
            return null;
        }

        private string GetGitFilePath()
        {
            try
            {
                ITextDocument document = _document.Value;
                if (document != null && !string.IsNullOrWhiteSpace(document.FilePath) && Repo != null)
                {
                    // Turns the on-disk path into the name the repository uses for content and
                    // blame lookups.
                    return Repo.GetFullname(document.FilePath);
                }
            }
            catch (Exception) { }
            return null;
        }

        private IHierarchicalDifferenceCollection GetCurrentChanges()
        {
            try
            {
                if (_fileStatus.IsOk())
                {
                    // With no HEAD text the old side is empty, so no buffer line gets a match and
                    // GetLineBlameAsync returns null for all of them.
                    string oldText = _tip.Value ?? "";
                    // CRLF becomes LF and a final newline is added before the diff, so the
                    // buffer's line ending style alone does not make lines differ from the HEAD
                    // text.
                    string newText = _view.TextSnapshot.GetText().Replace("\r\n", "\n") + "\n";
                    return TextDifferencingService.DiffStrings(oldText, newText, new StringDifferenceOptions
                    {
                        DifferenceType = StringDifferenceTypes.Line,
                        IgnoreTrimWhiteSpace = Utilities.Options.IgnoreTrimWhiteSpace,
                    });
                }
            }
            catch { }

            return null;
        }

        private IGitRepository GetRepository()
        {
            ITextDocument document = _document.Value;
            if (document != null && !string.IsNullOrWhiteSpace(document.FilePath))
            {
                // Repository lookup goes through the shared manager and depends on the UseLocalGit
                // option, so that option's change resets _safeRepo.
                return GitRepositoryManager.Instance.GetRepository(document.FilePath, Utilities.Options.UseLocalGit);
            }
            return null;
        }

        private GitFileStatus GetFileStatus()
        {
            ITextDocument document = _document.Value;
            if (document != null && !string.IsNullOrWhiteSpace(document.FilePath) && Repo != null && _gitFilePath.Value != null)
            {
                return Repo.GetStatus(_gitFilePath.Value);
            }
            // A missing document path, repository or git path all give Untracked.
            return GitFileStatus.Untracked;
        }

        private ITextDifferencingService GetTextDifferencingService()
        {
            // The selector service comes from the view's property bag and picks a differencing
            // service for the buffer's content type.
            return _view.Properties
                .GetProperty<ITextDifferencingSelectorService>(typeof(ITextDifferencingSelectorService))
                .GetTextDifferencingService(_view.TextBuffer.ContentType);
        }

        public bool Loaded => _fileStatus.IsOk();

        public string CurrentUserName => Repo?.Config?.UserName;
        public string CurrentEmail => Repo?.Config?.UserEmail;

        /// <summary>
        /// With a known repository, only a refresh whose path passes IsRepository resets the
        /// git-derived values and redraws the line; the repository object is kept. With no
        /// repository, the repository is reset too, so the next read tries to locate it again, and
        /// no redraw happens.
        /// </summary>
        private void Refresh(object sender, string e)
        {
            if (Repo != null)
            {
                if (Repo.IsRepository(e))
                {
                    _gitFilePath.Reset();
                    _fileStatus.Reset();
                    _blameHunks.Reset();
                    _currentChanges.Reset();
                    _tip.Reset();

                    Controllers.Controller.ViewHunk.RefreshLine(_view);
                }
            }
            else
            {
                _gitFilePath.Reset();
                _safeRepo.Reset();
                _fileStatus.Reset();
                _blameHunks.Reset();
                _currentChanges.Reset();
                _tip.Reset();
            }
        }

        private ITextDocument GetTextDocument()
        {
            return _view.GetTextDocument();
        }

        /// <summary>
        /// A null hunk asks for the current user's avatar, by the config email and with no commit
        /// SHA; a hunk asks for its author's avatar together with its commit SHA.
        /// </summary>
        public async Task<byte[]> GetAvatarDataAsync(GitLineHunk lineHunk, CancellationToken cancellationToken)
        {
            if (lineHunk == null && !string.IsNullOrEmpty(CurrentEmail))
            {
                return await Utilities.AvatarProvider.GetAvatarDataAsync(CurrentEmail, null, new AvatarOptions
                {
                    CachePath = Utilities.AvatarCachePath,
                    RemoteUrl = Repo?.RemoteUrl,
                    CustomAvatarSource = Utilities.Options.CustomAvatarSource,
                }, cancellationToken);

            }
            // Also reached by a null hunk when no user email is configured, which gives null.
            if (lineHunk?.Author == null) return null;
            return await Utilities.AvatarProvider.GetAvatarDataAsync(lineHunk.Author.Email, lineHunk.Commit.SHA, new AvatarOptions
            {
                CachePath = Utilities.AvatarCachePath,
                RemoteUrl = Repo?.RemoteUrl,
                CustomAvatarSource = Utilities.Options.CustomAvatarSource,
            }, cancellationToken);
        }

        /// <summary>
        /// The SafeLazy getters run on first read, so the order of construction here does not
        /// matter. _document is read at once, and events are hooked only when a document exists.
        /// </summary>
        internal GitRepository(IWpfTextView view)
        {
            _view = view;
            _textDifferencing = new SafeLazy<ITextDifferencingService>(GetTextDifferencingService);
            _document = new SafeLazy<ITextDocument>(GetTextDocument);
            _safeRepo = new SafeLazy<IGitRepository>(GetRepository);
            _fileStatus = new SafeLazy<GitFileStatus>(GetFileStatus);
            _gitFilePath = new SafeLazy<string>(GetGitFilePath);
            _currentChanges = new SafeLazy<IHierarchicalDifferenceCollection>(GetCurrentChanges);
            _blameHunks = new SafeLazy<List<GitLineHunk>>(GetBlameHunks);
            _tip = new SafeLazy<string>(GetTip);
            ITextDocument document = _document.Value;
            if (document != null)
            {
                document.FileActionOccurred += FileActionOccurred;
                Utilities.Options.PropertyChanged += SettingChanged;
                Controllers.Controller.Repository.Refresh += Refresh;
                _view.TextBuffer.PostChanged += PostChanged;
            }
        }

        /// <summary>
        /// Only changes raised by GitBlameOptions count. Whitespace handling changes both the blame
        /// and the diff, so those two are dropped and the line is redrawn. A git switch can change
        /// the repository, so the repository and all values built on it are dropped.
        /// </summary>
        private void SettingChanged(object sender, PropertyChangedEventArgs args)
        {
            if (sender is GitLineCodeLens.Options.GitBlameOptions)
            {
                switch (args.PropertyName)
                {
                    case nameof(Utilities.Options.IgnoreTrimWhiteSpace):
                        _blameHunks.Reset();
                        _currentChanges.Reset();
                        Controllers.Controller.ViewHunk.RefreshLine(_view);
                        break;
                    case nameof(Utilities.Options.UseLocalGit):
                        _safeRepo.Reset();
                        _fileStatus.Reset();
                        _blameHunks.Reset();
                        _currentChanges.Reset();
                        _tip.Reset();
                        break;
                }
            }
        }

        private void FileActionOccurred(object sender, TextDocumentFileActionEventArgs e)
        {
            // A rename can change the repository and the git path, so the whole chain is reset.
            if (e.FileActionType == FileActionTypes.DocumentRenamed)
            {
                _gitFilePath.Reset();
                _safeRepo.Reset();
                _fileStatus.Reset();
                _blameHunks.Reset();
                _currentChanges.Reset();
                _tip.Reset();
            }
            else if (e.FileActionType == FileActionTypes.ContentLoadedFromDisk)
            {
                // Reloading from disk changes the buffer but not HEAD, so only the diff is
                // rebuilt.
                _currentChanges.Reset();
            }
        }

        private GitLineHunk GetLineHunk(int lineNumber)
        {
            if (_blameHunks.Value == null)
            {
                return null;
            }
            GitLineHunk hunk = _blameHunks.Value.FirstOrDefault(r => r.LineNumber == lineNumber + 1);
            if (hunk != null)
            {
                return hunk;
            }
            return new GitLineHunk();
        }

        public Task<(int lineNumber, string content)?> GetOldContentAsync(GitLineHunk hunk, int length)
        {
            return Task.Run<(int lineNumber, string content)?>(() =>
            {
                try
                {
                    using (new TimeScope())
                    {
                        // A null hunk or a non-positive length means there is nothing to look up.
                        // A hunk without Previous has no older version, so previousText stays null
                        // and the result is null.
                        if (hunk == null || length <= 0) return null;
                        string commitText = Repo.GetContent(hunk.Commit.FileName, hunk.Commit.SHA, Encoding);
                        string previousText = (hunk.Previous == null ? null : Repo.GetContent(hunk.Previous.FileName, hunk.Previous.SHA, Encoding));
                        if (commitText != null && previousText != null)
                        {
                            (int, string)? result = GetLeftLine(previousText, commitText, hunk, length);
                            if (result != null)
                            {
                                return (result.Value.Item1 + 1, result.Value.Item2);
                            }
                            return null;
                        }
                    }
                }
                catch { }
                return null;
            });
        }

        /// <summary>
        /// line is the hunk's 1-based InitLineNumber made 0-based, a line in rightText (the hunk's
        /// commit). A line diff against leftText (the previous commit) is then searched for the
        /// difference that covers the block.
        /// </summary>
        private (int, string)? GetLeftLine(string leftText, string rightText, GitLineHunk hunk, int length)
        {
            int line = hunk.InitLineNumber - 1;
            IHierarchicalDifferenceCollection diff = TextDifferencingService.DiffStrings(leftText, rightText, new StringDifferenceOptions
            {
                IgnoreTrimWhiteSpace = Utilities.Options.IgnoreTrimWhiteSpace,
                DifferenceType = StringDifferenceTypes.Line,
            });
            if (diff != null)
            {
                foreach (Difference item in diff.Differences)
                {
                    // Only a difference whose right range covers the whole block from line to
                    // line+length-1 applies. For line 5 and length 3, it must cover lines 5 to 7,
                    // so its exclusive End is at least 8.
                    if (item.Right.Start <= line && item.Right.End >= (line + length))
                    {
                        // Added lines have no counterpart in the older text.
                        if (item.DifferenceType == DifferenceType.Add)
                        {
                            return null;
                        }
                        else
                        {
                            // GetSpanInOriginal turns a range of line indices into a character
                            // span, so the changed block can be cut out of each text.
                            Span leftSpan = diff.LeftDecomposition.GetSpanInOriginal(item.Left);
                            string leftSpanText = leftText.Substring(leftSpan.Start, leftSpan.Length);
                            Span rightSpan = diff.RightDecomposition.GetSpanInOriginal(item.Right);
                            string rightSpanText = rightText.Substring(rightSpan.Start, rightSpan.Length);
                            (int, string)? match = GetLeftMatch(leftSpanText, rightSpanText, line - item.Right.Start, length);
                            if (match == null)
                            {
                                return null;
                            }
                            else
                            {
                                return (match.Value.Item1 + item.Left.Start, match.Value.Item2.TrimEnd('\n'));
                            }
                        }
                    }
                }

                // No difference covered the block, so the first line is unchanged and its left
                // partner comes from the pairs of equal lines; only that one line is returned,
                // whatever the length.
                Tuple<int, int> matchLine = diff.MatchSequence.FirstOrDefault(r => r.Item2 == line);
                if (matchLine != null)
                {
                    Span leftLine = diff.LeftDecomposition.GetSpanInOriginal(new Span(matchLine.Item1, 1));
                    return (matchLine.Item1, leftText.Substring(leftLine.Start, leftLine.Length).TrimEnd('\n'));
                }
            }
            return null;
        }

        /// <summary>
        /// line is relative to rightText, and both texts are already cut to one changed region. A
        /// word diff finds which lines of leftText hold the words of right lines line through
        /// line+length-1. The result is the first such left line and the text of the left lines it
        /// spans.
        /// </summary>
        private (int, string)? GetLeftMatch(string leftText, string rightText, int line, int length)
        {
            if (string.IsNullOrEmpty(leftText) || string.IsNullOrEmpty(rightText))
            {
                return null;
            }

            List<Span> leftLines = Utilities.GetLineSpans(leftText);
            List<Span> rightLines = Utilities.GetLineSpans(rightText);
            int rangeLength = 0;
            for (int i = line; i < (line + length) && i < rightLines.Count; i++)
            {
                rangeLength += rightLines[i].Length;
            }
            Span rightLine = rightLines[line];
            Span rightLineSpan = new Span(rightLine.Start, rangeLength);
            IHierarchicalDifferenceCollection diff = TextDifferencingService.DiffStrings(leftText, rightText,
                new StringDifferenceOptions
                {
                    IgnoreTrimWhiteSpace = Utilities.Options.IgnoreTrimWhiteSpace,
                    DifferenceType = StringDifferenceTypes.Word
                });
            // Sentinels for the min and max left line index; end staying -1 means no match was
            // found, and the result is null.
            int start = int.MaxValue;
            int end = -1;
            foreach (Difference item in diff.Differences)
            {
                if (item.DifferenceType == DifferenceType.Add)
                {
                    Span rightSpan = diff.RightDecomposition.GetSpanInOriginal(item.Right);
                    // Only an inserted run that holds the whole range ends the search with null,
                    // because all of those words are new; inserts elsewhere are skipped.
                    if (!rightSpan.Contains(rightLineSpan))
                    {
                        continue;
                    }

                    return null;
                }
                else if (item.DifferenceType == DifferenceType.Change)
                {
                    Span rightSpan = diff.RightDecomposition.GetSpanInOriginal(item.Right);
                    // A changed run that touches the range is narrowed by a character diff to the
                    // left lines whose characters match inside it.
                    if (rightLineSpan.IntersectsWith(rightSpan))
                    {
                        Span leftSpan = diff.LeftDecomposition.GetSpanInOriginal(item.Left);
                        (int s, int e) = SubMatch(rightLineSpan, leftLines, rightSpan, leftSpan, leftText, rightText);
                        start = start > s ? s : start;
                        end = end < e ? e : end;
                    }
                }
            }
            bool findMatch = false;
            // Unchanged words inside the range widen start and end to the left lines holding their
            // partners. When whitespace is ignored, whitespace-only words are not counted.
            foreach (Tuple<int, int> item in diff.MatchSequence)
            {
                (int left, int right) = item;
                Span rightWordSpan = diff.RightDecomposition.GetElementInOriginal(right);
                if (rightLineSpan.Contains(rightWordSpan))
                {
                    if (!Utilities.Options.IgnoreTrimWhiteSpace || !string.IsNullOrWhiteSpace(rightText.Substring(rightWordSpan.Start, rightWordSpan.Length)))
                    {
                        Span leftSpan = diff.LeftDecomposition.GetElementInOriginal(left);
                        for (int i = 0; i < leftLines.Count; i++)
                        {
                            if (leftLines[i].Contains(leftSpan))
                            {
                                start = start > i ? i : start;
                                end = end < i ? i : end;
                            }
                        }
                        findMatch = true;
                    }
                }
                else if (findMatch)
                {
                    break;
                }
            }
            if (end != -1)
            {
                int matchLength = 0;
                // Adds up the lengths of left lines start through end, so one substring covers the
                // whole matched block.
                for (int i = start; i <= end; i++)
                {
                    matchLength += leftLines[i].Length;
                }
                return (start, Utilities.TrimOne(leftText.Substring(leftLines[start].Start, matchLength), '\n'));
            }
            return null;
        }

        /// <summary>
        /// A character diff between one changed left run and one changed right run. Result
        /// positions are relative to those substrings, so they are shifted by leftSpan.Start and
        /// rightSpan.Start before being compared with whole-text spans. With no match it returns
        /// (int.MaxValue, -1), which leaves the caller's min and max unchanged.
        /// </summary>
        private (int, int) SubMatch(Span rightLineSpan, List<Span> leftLines, Span rightSpan, Span leftSpan, string leftText, string rightText)
        {
            int start = int.MaxValue;
            int end = -1;
            IHierarchicalDifferenceCollection result = TextDifferencingService.DiffStrings(leftText.Substring(leftSpan.Start, leftSpan.Length), rightText.Substring(rightSpan.Start, rightSpan.Length), new StringDifferenceOptions
            {
                IgnoreTrimWhiteSpace = Utilities.Options.IgnoreTrimWhiteSpace,
                DifferenceType = StringDifferenceTypes.Character,
            });
            foreach ((int left, int right) in result.MatchSequence)
            {
                Span rightWordSpan = result.RightDecomposition.GetElementInOriginal(right);
                rightWordSpan = new Span(rightSpan.Start + rightWordSpan.Start, rightWordSpan.Length);
                if (rightLineSpan.Contains(rightWordSpan))
                {
                    Span leftWordSpan = result.LeftDecomposition.GetElementInOriginal(left);
                    leftWordSpan = new Span(leftSpan.Start + leftWordSpan.Start, leftWordSpan.Length);
                    for (int i = 0; i < leftLines.Count; i++)
                    {
                        if (leftLines[i].Contains(leftWordSpan))
                        {
                            start = start > i ? i : start;
                            end = end < i ? i : end;
                        }
                    }
                }
                else if (end != -1)
                {
                    break;
                }
            }
            return (start, end);
        }

        public Task<List<GitLineHunk>> GetPrevHunksAsync(GitLineHunk lineHunk, int oldLineNumber, int length = 1)
        {
            return Task.Run(() =>
            {
                try
                {
                    // A hunk with no previous version, or a negative line, gives null rather than
                    // blame.
                    if (_blameHunks == null || lineHunk == null || lineHunk.Previous == null || oldLineNumber < 0)
                    {
                        return null;
                    }
                    // Blames length lines of the previous version of the file, starting at
                    // oldLineNumber, at the previous commit.
                    return Repo.Blame(lineHunk.Previous.FileName, oldLineNumber, length, lineHunk.Previous.SHA, Utilities.Options.IgnoreTrimWhiteSpace);
                }
                catch { }

                return null;
            });
        }

        /// <summary>
        /// Each buffer edit drops the diff, and the next GetLineBlameAsync builds it again from the
        /// new snapshot.
        /// </summary>
        private void PostChanged(object sender, EventArgs e)
        {
            _currentChanges.Reset();
        }

        public void ViewDiff(GitLineHunk hunk)
        {
            Controllers.Controller.Repository.ViewDiff(hunk, _gitFilePath.Value, Repo, Encoding);
        }

        public void ViewCommit(string id)
        {
            Controllers.Controller.Repository.ViewCommitDetails(Repo.RootPath, Repo?.Head?.BranchName, id);
        }

        public Task<GitLineHunk> GetLineBlameAsync(int line)
        {
            return Task.Run(() =>
            {
                try
                {
                    IHierarchicalDifferenceCollection diff = _currentChanges.Value;
                    Tuple<int, int> matchLine = diff?.MatchSequence.FirstOrDefault(r => r.Item2 == line);
                    if (matchLine == null)
                    {
                        return null;
                    }
                    return GetLineHunk(matchLine.Item1);
                }
                catch (Exception) { }
                return null;
            });
        }

        public void Dispose()
        {
            // A second call returns at once, so handlers are never removed twice.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_document.IsValueCreated && _document.Value != null)
            {
                _document.Value.FileActionOccurred -= FileActionOccurred;
            }
            _view.TextBuffer.PostChanged -= PostChanged;
            Utilities.Options.PropertyChanged -= SettingChanged;
            Controllers.Controller.Repository.Refresh -= Refresh;
        }
    }
}
