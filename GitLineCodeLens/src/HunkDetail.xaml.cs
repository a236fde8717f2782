/*
 * Shows one blame hunk's commit in a tooltip control: the author, date, SHA, the message rendered
 * as markdown, an avatar, and a side-by-side word and character diff of the hunk's old lines
 * against its current lines. InitHunk resets the view and the cache for a new hunk, and Loaded
 * then starts UpdateAllAsync. UpdateAllAsync cancels any earlier refresh and runs the data load
 * and the avatar load together under one token. The data load takes the old text from the cache or
 * the repository and renders the diff on the main thread through LoadDiffText. It then stores the
 * previous hunks in the cache, which the prev and next buttons and the per-row previous-hunk
 * button use to move to another hunk through SetHunk and a new refresh.
 */
using CalreTia.Git.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Differencing;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using GitLineCodeLens.Themes;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Formatting;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using GitLineCodeLens.Controllers;
using GitLineCodeLens.Controls;
using BindingMode = System.Windows.Data.BindingMode;
using CheckBox = System.Windows.Controls.CheckBox;
using Grid = System.Windows.Controls.Grid;
using GridSplitter = System.Windows.Controls.GridSplitter;
using Image = System.Windows.Controls.Image;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using RadioButton = System.Windows.Controls.RadioButton;
using ResizeMode = System.Windows.ResizeMode;
using Size = System.Drawing.Size;
using TextBox = System.Windows.Controls.TextBox;
using TextChangedEventArgs = System.Windows.Controls.TextChangedEventArgs;
using ToolTip = System.Windows.Controls.ToolTip;
using UserControl = System.Windows.Controls.UserControl;
using GitLineCodeLens.Core;
using System.Diagnostics;
using GitLineCodeLens.Properties;
using GitLineCodeLens.Models;

namespace GitLineCodeLens
{
    /// <summary>
    /// HunkDetail.xaml 的交互逻辑
    /// </summary>
    public partial class HunkDetail : UserControl
    {
        /// <summary>
        /// View model set as DataContext in the constructor; its .Value properties carry the text,
        /// the avatar and the button visibilities that the markup shows.
        /// </summary>
        private readonly HunkDetailModel _model;
        private readonly IWpfTextView _view;
        /// <summary>
        /// Resolved once per text view; it supplies old content, previous hunks, avatar data and
        /// the differencing service used by SubDiffText.
        /// </summary>
        private readonly GitRepository repository;
        /// <summary>
        /// Per-hunk cache of previous hunks, their contents and a PrevChecked flag that records
        /// whether they were already fetched; InitHunk clears it for every new hunk.
        /// </summary>
        private readonly HunkDetailCache _cache;
        /// <summary>
        /// Old-side text shown in LeftContent; null means there is no old side, which LoadDiffText
        /// renders as a hidden panel diffed against an empty string.
        /// </summary>
        string? _leftText;
        GitLineHunk? _currentHunk;
        bool _processing = false;
        /// <summary>
        /// Lazy, so the shell service is looked up on the first copy rather than at construction;
        /// GetStatusbar must run on the UI thread.
        /// </summary>
        private readonly Lazy<IVsStatusbar?> vsStatusbar;

        internal GitLineHunk? CurrentHunk => _currentHunk;

        /// <summary>
        /// 设置当前行的数据
        /// </summary>
        /// <param name="hunk"></param>
        /// <param name="rightText"></param>
        internal void InitHunk(GitLineHunk? hunk, string? rightText)
        {
            // Everything from the previous hunk is cleared first, so a stale diff or message is
            // not shown while the asynchronous load for the new hunk runs.
            _cache.Clear();
            ClearLeft();
            FCanvas.Children.Clear();
            RightContent.Inlines.Clear();
            Message.Inlines.Clear();

            // Null becomes empty and Utilities.TrimOne is applied with '\n' before caching, so the
            // cache entry and the diff see the same string.
            rightText = Utilities.TrimOne(rightText ?? "", '\n');
            _cache.Update(hunk, rightText);

            // Stays collapsed until UpdateDataAsync knows whether there is anything to compare or
            // navigate to.
            _model.DiffVisibility.Value = Visibility.Collapsed;
            SetHunk(hunk, rightText);
        }
        /// <summary>
        /// Drops _leftText so the next refresh fetches the old side again. The avatar is kept only
        /// when the author's email matches the loaded image and an image exists; otherwise clearing
        /// _avatarEmail makes UpdateAvatarAsync fetch it again.
        /// </summary>
        private void SetHunk(GitLineHunk? hunk, string? rightText)
        {
            _rightText = rightText;
            _leftText = null;
            _currentHunk = hunk;
            if (_avatarEmail != _currentHunk?.Author.Email || _model.AvatarSource.Value == null)
            {
                ClearAvatar();
            }
        }



        /// <summary>
        /// ViewCommit carries the current commit's SHA, ViewDiff the current hunk; both are raised
        /// from the buttons' click handlers.
        /// </summary>
        public event EventHandler<string>? ViewCommit;
        internal event EventHandler<GitLineHunk>? ViewDiff;
        HunkDetailTip _tip;
        /// <summary>
        /// Created only when the cached item reports HasManyPrev; its Tag holds the zero-based row
        /// of LeftContent under the pointer.
        /// </summary>
        private TextBlock? ManyPrevBtn;
        /// <summary>
        /// Vertical line beside the old text that marks the rows belonging to the previous hunk
        /// under the pointer.
        /// </summary>
        private System.Windows.Shapes.Line? _rightMargin;
        private IVsStatusbar? GetStatusbar()
        {
            // The global service lookup needs the main thread; the lazy value is first read from
            // CopyText, a mouse handler.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetStatusbar));
            return Package.GetGlobalService(typeof(SVsStatusbar)) as IVsStatusbar;
        }
        private void ClearAvatar()
        {
            _model.AvatarSource.Value = null;
            _avatarEmail = null;
        }
        /// <summary>
        /// Last string put on the clipboard, so repeated right-clicks on the same text do not copy
        /// or update the status bar again.
        /// </summary>
        private string? _copiedText = string.Empty;
        string? _rightText = string.Empty;
        /// <summary>
        /// Email the loaded avatar belongs to; UpdateAvatarAsync fetches only when the current
        /// author's email differs from it.
        /// </summary>
        string? _avatarEmail = "";
        internal HunkDetail(IWpfTextView view, HunkDetailTip tip)
        {
            _model = new HunkDetailModel();
            // DataContext is assigned before InitializeComponent, so bindings created there
            // resolve against this model.
            DataContext = _model;
            InitializeComponent();
            Loaded += HunkDetail_Loaded;
            Unloaded += HunkDetail_Unloaded;
            _view = view;
            repository = Controller.Repository.GetRepository(view);
            vsStatusbar = new Lazy<IVsStatusbar?>(GetStatusbar);
            _model.NextVisibility.Value = Visibility.Collapsed;
            _model.PrevVisibility.Value = Visibility.Collapsed;
            // Hiding the control cancels any refresh still running.
            IsVisibleChanged += HunkDetail_IsVisibleChanged;
            ClearAvatar();
            _tip = tip;
            _cache = new HunkDetailCache();
        }
        private void HunkDetail_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                // The pending loads stop at their next cancellation check instead of writing into
                // a hidden control; the next UpdateAllAsync creates a new source.
                _tokenSource?.Cancel();
                _tokenSource?.Dispose();
                _tokenSource = null;
            }
        }

        CancellationTokenSource? _tokenSource = null;
        async Task UpdateAllAsync()
        {
            // Each refresh cancels and disposes the previous token source before creating its own,
            // so only the latest refresh gets past its cancellation checks.
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
            }
            _tokenSource = new CancellationTokenSource();
            var cancellationToken = _tokenSource.Token;

            try
            {
                // Data and avatar load run together; any exception from either is caught and
                // dropped, leaving whatever UI was already built.
                await Task.WhenAll(
                        UpdateDataAsync(cancellationToken),
                        UpdateAvatarAsync(cancellationToken));
            }
            catch (Exception)
            {
            }
        }

        async Task UpdateDataAsync(CancellationToken cancellationToken)
        {
            // The message, the canvas marks and the old side are cleared before loading so nothing
            // from the earlier hunk stays on screen.
            this.Message.Inlines.Clear();
            this.FCanvas.Children.Clear();
            this.ClearLeft();

            // The model values are assigned on a pool thread. SHAShort takes the first seven
            // characters, so it needs a SHA of at least seven; Date uses the "G" pattern of the
            // current culture in local time.
            await Task.Run(() =>
            {
                _model.PrevVisibility.Value = Visibility.Collapsed;
                _model.NextVisibility.Value = Visibility.Collapsed;
                _model.Email.Value = _currentHunk?.Author?.Email;
                _model.Name.Value = _currentHunk?.Author?.Name;
                _model.SHA.Value = _currentHunk?.Commit?.SHA;
                _model.SHAShort.Value = _currentHunk?.Commit?.SHA?.Substring(0, 7);
                _model.Date.Value = _currentHunk?.Author?.When.LocalDateTime.ToString("G");
                _model.Message.Value = _currentHunk?.Commit?.Message?.TrimEnd();
            });
            // A newer refresh or hiding the control may have cancelled this one while the pool
            // work ran.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            var inlines = Core.MarkdownParser.ParseMarkdown(_model.Message);
            if (inlines?.Count > 0)
            {
                this.Message.Inlines.AddRange(inlines);
            }
            // Without a cache entry there is nothing to compare or navigate, so the diff area
            // stays collapsed as InitHunk left it.
            var item = _cache.Get(_currentHunk);
            if (item == null)
            {
                return;
            }
            // First estimate from the cached navigation flags; it is refined at the later
            // assignment once the old content is known.
            _model.DiffVisibility.Value = item.HasPrev || item.HasNext ? Visibility.Visible : Visibility.Collapsed;
            string? content = null;
            var lineNumber = -1;

            // Once previous hunks were fetched for this item, the old text comes from the cache
            // and lineNumber stays -1.
            if (item.PrevChecked)
            {
                content = _cache.GetPrevContent(item);
            }
            else
            {
                // The repository is given the line count of the current text and returns the old
                // content together with a line number used for the previous-hunk query below.
                var oldContent = await repository.GetOldContentAsync(_currentHunk, Utilities.LineCount(_rightText));
                if (oldContent != null)
                {
                    content = oldContent.Value.content;
                    lineNumber = oldContent.Value.lineNumber;
                }
                // A newer refresh may have started while the old content was read.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
            }
            // The diff area is shown when there is old text to compare or a newer hunk to move to.
            _model.DiffVisibility.Value = (!string.IsNullOrEmpty(content) || item.HasNext) ? Visibility.Visible : Visibility.Collapsed;
            _leftText = content;
            // UpdateUIAsync switches to the main thread when needed, so the code after this await
            // touches the controls from the main thread.
            await UpdateUIAsync();

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            if (!item.PrevChecked)
            {
                // Previous hunks are asked for only when the old content came from the repository
                // with a valid line number and the hunk has a Previous; the query covers as many
                // lines as the old content has.
                var prevHunks = lineNumber >= 0 && _currentHunk?.Previous != null ?
                    await repository.GetPrevHunksAsync(_currentHunk, lineNumber, Utilities.LineCount(content))
                    : null;
                if (prevHunks?.Count > 0)
                {
                    _cache.UpdatePrev(item, prevHunks, content);
                }
                else
                {
                    // With no previous hunks, an empty old side or one identical to the current
                    // text is hidden because it adds nothing.
                    if (string.IsNullOrEmpty(content) || _leftText == _rightText)
                    {
                        LeftContent.Visibility = Visibility.Collapsed;
                    }
                }
                // Set whether or not hunks were found, so revisiting this item reuses the cache
                // instead of querying again.
                item.PrevChecked = true;
            }
            if (item.HasPrev)
            {
                _model.PrevVisibility.Value = Visibility.Visible;
            }
            else
            {
                // Without a single previous hunk, the per-row button is built when the item has
                // several previous hunks.
                UpdatePrevEvent(item);
            }
            if (item.HasNext)
            {
                _model.NextVisibility.Value = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds the hover button and the margin line inside FCanvas after LoadDiffText has
        /// cleared and redrawn it. Z-indexes 2 and 3 keep them above the gutter marks drawn at 1.
        /// The mouse handlers go on both LeftContent and FCanvas so pointer movement over either
        /// one updates the targeted row.
        /// </summary>
        private void UpdatePrevEvent(HunkDetailItem item)
        {
            if (item.HasManyPrev)
            {
                var manyBtn = new TextBlock();
                // The style is applied only when the resource exists and is a Style; otherwise the
                // button keeps default TextBlock styling.
                if (Resources.Contains("FontIconT"))
                {
                    if (Resources["FontIconT"] is Style style)
                    {
                        manyBtn.Style = style;
                    }
                }
                manyBtn.Background = Theme.Instance.RemoveWord;
                manyBtn.Cursor = Cursors.Hand;
                manyBtn.Visibility = Visibility.Collapsed;
                manyBtn.Text = "\uE760";
                manyBtn.MouseUp += ManyPrevBtnMouseUp;

                // Starts as a zero-length line; UpdateRightMargin sets its top and its Y2 to span
                // the hovered hunk's rows.
                _rightMargin = new()
                {
                    Stroke = Theme.Instance.RemoveWordBorder,
                    StrokeThickness = 2,
                    Y1 = 0,
                    Y2 = 0,
                    X1 = 0,
                    X2 = 0
                };
                Canvas.SetLeft(manyBtn, 1);

                Panel.SetZIndex(manyBtn, 2);
                Panel.SetZIndex(_rightMargin, 3);
                Canvas.SetRight(_rightMargin, 1);
                _rightMargin.Visibility = Visibility.Collapsed;
                FCanvas.Children.Add(manyBtn);
                FCanvas.Children.Add(_rightMargin);
                ManyPrevBtn = manyBtn;
                LeftContent.MouseEnter += LeftContentMouseEnter;
                LeftContent.MouseMove += LeftContentMouseMove;
                LeftContent.MouseLeave += LeftContentMouseLeave;

                FCanvas.MouseEnter += LeftContentMouseEnter;
                FCanvas.MouseMove += LeftContentMouseMove;
                FCanvas.MouseLeave += LeftContentMouseLeave;
            }
        }
        /// <summary>
        /// Detaches the handlers UpdatePrevEvent attached and drops the button and line references,
        /// so the hover handlers' ManyPrevBtn checks fail. The elements themselves leave the canvas
        /// when FCanvas.Children is cleared; removing a handler that was never added does nothing.
        /// </summary>
        void ClearLeft()
        {
            LeftContent.Text = "";
            LeftContent.Visibility = Visibility.Collapsed;
            this.LeftContent.Inlines.Clear();
            if (ManyPrevBtn != null)
            {
                ManyPrevBtn.MouseUp -= ManyPrevBtnMouseUp;
                ManyPrevBtn = null;
                _rightMargin = null;
            }
            LeftContent.MouseEnter -= LeftContentMouseEnter;
            LeftContent.MouseMove -= LeftContentMouseMove;
            LeftContent.MouseLeave -= LeftContentMouseLeave;
            FCanvas.MouseEnter -= LeftContentMouseEnter;
            FCanvas.MouseMove -= LeftContentMouseMove;
            FCanvas.MouseLeave -= LeftContentMouseLeave;

        }
        private void ManyPrevBtnMouseUp(object sender, MouseEventArgs args)
        {
            // Tag is set by the hover handlers; ChangeCommitAsync selects the previous hunk whose
            // rows contain that index.
            if (ManyPrevBtn is { Tag: int index })
            {
                // Marked handled so the routed MouseUp does not bubble to the parent elements.
                args.Handled = true;
                ChangeCommitAsync(false, index);
            }
        }
        private void LeftContentMouseEnter(object sender, MouseEventArgs args)
        {
            if (ManyPrevBtn is { } manyPrevBtn)
            {
                var point = args.GetPosition(FCanvas);
                // Row is ceil(y / LineHeight) - 1: with LineHeight 18, y = 40 gives ceil(2.22) = 3
                // and row 2, while y = 36 gives row 1, so a boundary belongs to the upper row. At
                // y = 0 the row is -1, which matches no hunk.
                var index = (int)Math.Ceiling(point.Y / LeftContent.LineHeight);
                // The button shows only while the pointer is within LeftContent's rendered height,
                // measured in FCanvas coordinates.
                manyPrevBtn.Visibility = LeftContent.ActualHeight >= point.Y ? Visibility.Visible : Visibility.Collapsed;
                manyPrevBtn.Tag = index - 1;
                UpdateRightMargin(index - 1);
            }
        }
        private void LeftContentMouseMove(object sender, MouseEventArgs args)
        {
            if (ManyPrevBtn is { } manyPrevBtn)
            {
                var point = args.GetPosition(FCanvas);
                var index = (int)Math.Ceiling(point.Y / LeftContent.LineHeight);
                // Nothing changes while the pointer stays in the same row, which avoids
                // repositioning on every move.
                if (manyPrevBtn.Tag is int i)
                {
                    if (i == index - 1)
                    {
                        return;
                    }
                }
                manyPrevBtn.Visibility = LeftContent.ActualHeight >= point.Y ? Visibility.Visible : Visibility.Collapsed;
                manyPrevBtn.Tag = index - 1;
                UpdateRightMargin(index - 1);
            }
        }
        private void LeftContentMouseLeave(object sender, MouseEventArgs args)
        {
            // Leave fires for both LeftContent and FCanvas; the button stays while the pointer is
            // still over the text or the button itself, so moving onto the button does not hide
            // it. The margin line is not hidden here.
            if (LeftContent.IsMouseOver)
            {
                return;
            }

            if (ManyPrevBtn is { } manyPrevBtn)
            {
                if (manyPrevBtn.IsMouseOver)
                {
                    return;
                }
                manyPrevBtn.Visibility = Visibility.Collapsed;
            }
        }

        (int top, int count)? GetRightMarginPosition(int index)
        {
            // PrevHunks are laid out top to bottom in order, each taking LineCount rows, so a row
            // index falls in the hunk whose cumulative range [total, total + count) contains it.
            // With counts 2 and 3, index 3 gives (2, 3).
            var total = 0;
            var item = _cache.Get(_currentHunk);
            foreach (var prev in item.PrevHunks)
            {
                var itemCount = prev.LineCount;
                if (total <= index && index < total + itemCount)
                {
                    return (total, prev.LineCount);
                }
                total += itemCount;
            }
            // Null when the index is negative or lies beyond the last row of the previous hunks.
            return null;
        }

        private void UpdateRightMargin(int index)
        {
            var pos = GetRightMarginPosition(index);

            // The line starts at the hunk's first row and spans its rows; with top 2, count 3 and
            // LineHeight 18 it sits at 36 and is 54 long. The button is centred in that first row
            // at 36 + (18 - Height) / 2.
            if (pos != null)
            {
                Canvas.SetTop(_rightMargin, pos.Value.top * LeftContent.LineHeight);
                _rightMargin.Y2 = LeftContent.LineHeight * pos.Value.count;
                _rightMargin.Visibility = Visibility.Visible;
                Canvas.SetTop(ManyPrevBtn, pos.Value.top * LeftContent.LineHeight + (LeftContent.LineHeight - ManyPrevBtn.Height) / 2);
            }
            else
            {
                // Outside every previous hunk only the line is hidden; the button keeps its last
                // position.
                _rightMargin.Visibility = Visibility.Collapsed;
            }
        }

        private async Task UpdateAvatarAsync(CancellationToken cancellationToken)
        {
            var email = _currentHunk?.Author?.Email;
            // Fetches only when the author differs from the loaded image's owner, so moving
            // between hunks by the same author reuses the avatar.
            if (_avatarEmail != email)
            {
                var avatarData = await repository.GetAvatarDataAsync(_currentHunk, cancellationToken);
                if (avatarData != null)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    // Navigation can replace _currentHunk during the await, so the image is
                    // applied only if the author is still the same; null data leaves the current
                    // avatar in place.
                    if (email == _currentHunk?.Author?.Email)
                    {
                        _avatarEmail = email;
                        _model.AvatarSource.Value = avatarData;
                    }
                }
            }
        }

        async Task UpdateUIAsync()
        {
            if (!ThreadHelper.CheckAccess())
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            }
            LoadDiffText();
        }

        /// <summary>
        /// ClearAvatar also resets _avatarEmail, so the next Loaded fetches the avatar again; the
        /// running refresh is cancelled by IsVisibleChanged, not here.
        /// </summary>
        private void HunkDetail_Unloaded(object sender, RoutedEventArgs e)
        {
            //释放大量资源
            ClearAvatar();
            _model.Message.Value = "";
            Message.Inlines.Clear();

            ClearLeft();
            RightContent.Text = "";
            RightContent.Inlines.Clear();
        }
        private void HunkDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset so the first right-click after the control reopens always copies, even for the
            // same text as before.
            _copiedText = string.Empty;
            // Started without awaiting; UpdateAllAsync catches its own exceptions.
            UpdateAllAsync();
        }
        private void LoadDiffText()
        {
            try
            {
                // Both sides use a fixed 18-unit line height and 12-point font; the gutter rows in
                // DrawCanvas and the hover row math rely on this height.
                LeftContent.LineHeight = 18;
                LeftContent.FontSize = 12;

                RightContent.LineHeight = 18;
                RightContent.FontSize = 12;

                this.FCanvas.Children.Clear();
                this.LeftContent.Inlines.Clear();
                this.RightContent.Inlines.Clear();

                var rightText = _rightText ?? "";
                var leftText = _leftText;
                // A null old side is hidden but still diffed as an empty string, so the current
                // text is rendered alone.
                if (leftText == null)
                {
                    this.LeftContent.Visibility = Visibility.Collapsed;
                    leftText = "";
                }
                else
                {
                    this.LeftContent.Visibility = Visibility.Visible;
                }
                // With the option on, whole texts are trimmed before diffing, and the line counts
                // passed to DrawCanvas also come from the trimmed texts.
                if (Utilities.Options.IgnoreTrimWhiteSpace)
                {
                    leftText = leftText.Trim();
                    rightText = rightText.Trim();
                }

                SubDiffText(leftText, rightText, StringDifferenceTypes.Word);
                DrawCanvas(Utilities.LineCount(leftText), Utilities.LineCount(rightText));
            }
            catch { }
        }

        /// <summary>
        /// Walks the differences in order and appends, for each one, its unchanged context before,
        /// the changed left and right spans with borders, and the context after. leftIndex and
        /// rightIndex track the end of emitted text in decomposition units, so Before context
        /// already written as the previous difference's After is skipped. GetSpanInOriginal maps
        /// those units back to character offsets for Substring.
        /// </summary>
        private void SubDiffText(string leftText, string rightText, StringDifferenceTypes differenceType)
        {

            var options = new StringDifferenceOptions
            {
                DifferenceType = differenceType,
                IgnoreTrimWhiteSpace = Utilities.Options.IgnoreTrimWhiteSpace,
            };

            var diff = repository.TextDifferencingService.DiffStrings(leftText, rightText, options);

            var leftIndex = 0;
            var rightIndex = 0;
            foreach (var it in diff)
            {
                if (it.Before != null)
                {
                    if (!it.Before.Left.IsEmpty)
                    {
                        if (leftIndex <= it.Before.Left.Start)
                        {
                            var span = diff.LeftDecomposition.GetSpanInOriginal(it.Before.Left);
                            MultiInlineAdd(LeftContent.Inlines, leftText.Substring(span.Start, span.Length), true);
                            leftIndex = it.Before.Left.End;
                        }
                    }
                    if (!it.Before.Right.IsEmpty)
                    {
                        if (rightIndex <= it.Before.Right.Start)
                        {
                            var span = diff.RightDecomposition.GetSpanInOriginal(it.Before.Right);
                            MultiInlineAdd(RightContent.Inlines, rightText.Substring(span.Start, span.Length), true);
                            rightIndex = it.Before.Right.End;
                        }
                    }
                }
                //区分差异和行差异
                if (it.DifferenceType == DifferenceType.Change && differenceType == StringDifferenceTypes.Word && it.Before == null && it.After == null)
                {
                    var left = diff.LeftDecomposition.GetSpanInOriginal(it.Left);
                    var right = diff.RightDecomposition.GetSpanInOriginal(it.Right);
                    leftIndex = it.Left.End;
                    rightIndex = it.Right.End;
                    SubDiffText(leftText.Substring(left.Start, left.Length), rightText.Substring(right.Start, right.Length), StringDifferenceTypes.Character);
                    continue;
                }
                if (!it.Left.IsEmpty)
                {
                    var span = diff.LeftDecomposition.GetSpanInOriginal(it.Left);
                    MultiInlineAdd(LeftContent.Inlines, leftText.Substring(span.Start, span.Length), true, true);
                    leftIndex = it.Left.End;
                }
                if (!it.Right.IsEmpty)
                {
                    var span = diff.RightDecomposition.GetSpanInOriginal(it.Right);
                    MultiInlineAdd(RightContent.Inlines, rightText.Substring(span.Start, span.Length), false, true);
                    rightIndex = it.Right.End;
                }
                if (it.After != null)
                {
                    if (!it.After.Left.IsEmpty)
                    {
                        var span = diff.LeftDecomposition.GetSpanInOriginal(it.After.Left);
                        MultiInlineAdd(LeftContent.Inlines, leftText.Substring(span.Start, span.Length), true);
                        leftIndex = it.After.Left.End;
                    }
                    if (!it.After.Right.IsEmpty)
                    {
                        var span = diff.RightDecomposition.GetSpanInOriginal(it.After.Right);
                        MultiInlineAdd(RightContent.Inlines, rightText.Substring(span.Start, span.Length), true);
                        rightIndex = it.After.Right.End;
                    }
                }
            }
            // Identical texts produce no differences, so both sides are shown whole without
            // borders.
            if (!diff.Any())
            {
                MultiInlineAdd(LeftContent.Inlines, leftText, true);
                MultiInlineAdd(RightContent.Inlines, rightText, true);
            }
        }

        /// <summary>
        /// Splits text at '\n' into pieces separated by LineBreak and drops every '\r': "ab\r\ncd"
        /// gives "ab", LineBreak, "cd". Consecutive newlines give consecutive LineBreaks with no
        /// empty pieces between them.
        /// </summary>
        private void MultiInlineAdd(InlineCollection inlines, string text, bool left = true, bool needBorder = false)
        {
            var sb = new StringBuilder();
            foreach (var it in text)
            {
                if (it == '\n')
                {
                    if (sb.Length > 0)
                    {
                        inlines.Add(GetInlineUI(sb.ToString(), left, needBorder));
                        sb.Clear();
                    }
                    inlines.Add(new LineBreak());
                    continue;
                }
                if (it == '\r')
                {
                    continue;
                }
                sb.Append(it);

            }
            if (sb.Length > 0)
            {
                inlines.Add(GetInlineUI(sb.ToString(), left, needBorder));
            }
        }
        /// <summary>
        /// Each piece is a non-wrapping TextBlock inside a Border of full line height, hosted
        /// inline; the inner line height is 4 less to leave room for the 2-unit top and bottom
        /// border. LeftContent's line height serves both sides, which LoadDiffText sets equal.
        /// </summary>
        private Inline GetInlineUI(string text, bool left = true, bool needBorder = false)
        {
            var container = new InlineUIContainer();
            var inline = new TextBlock
            {
                TextWrapping = TextWrapping.NoWrap,
                Text = text,
                VerticalAlignment = VerticalAlignment.Center,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                LineHeight = LeftContent.LineHeight - 4
            };
            var border = new Border
            {
                Height = LeftContent.LineHeight,
                VerticalAlignment = VerticalAlignment.Center,
                BorderThickness = new(2, 2, 2, 2),
                Child = inline,
                Margin = new(0, 0, 0, 0),
                ClipToBounds = true
            };
            container.BaselineAlignment = System.Windows.BaselineAlignment.Center;
            container.Child = border;
            // Context pieces keep a transparent 2-unit top and bottom border so they line up
            // vertically with bordered pieces; the left flag only matters for bordered ones.
            if (!needBorder)
            {
                border.BorderThickness = new Thickness(0, 2, 0, 2);
                border.BorderBrush = Brushes.Transparent;
                return container;
            }
            // Bordered left pieces use the removed-word colours, right pieces the added-word
            // colours.
            if (left)
            {
                border.Background = Theme.Instance.RemoveWord;
                border.BorderBrush = Theme.Instance.RemoveWordBorder;
            }
            else
            {
                border.Background = Theme.Instance.AddWord;
                border.BorderBrush = Theme.Instance.AddWordBorder;
            }


            return container;
        }

        /// <summary>
        /// Draws a 15-wide gutter: a minus mark for each old row, then a plus mark for each new row
        /// stacked below the old block. With LineHeight 18, two old and three new rows put the
        /// minus dashes at 8.5 and 26.5, the old background 36 tall, and the first plus bar at 36 +
        /// 5 = 41. A hidden side adds no rows and no offset.
        /// </summary>
        private void DrawCanvas(int leftCount, int rightCount)
        {
            double leftOffsetY = 0;
            if (LeftContent.Visibility == Visibility.Visible)
            {
                for (int i = 0; i < leftCount; i++)
                {
                    var dash = new System.Windows.Shapes.Rectangle
                    {
                        Fill = Theme.Instance.ToolTipText,
                        Height = 1,
                        Width = 8
                    };
                    Canvas.SetLeft(dash, (15 - dash.Width) / 2);
                    Canvas.SetTop(dash, (LeftContent.LineHeight - dash.Height) / 2 + leftOffsetY);
                    this.FCanvas.Children.Add(dash);
                    // Marks sit at z-index 1 above the coloured backgrounds, which keep the
                    // default 0.
                    Panel.SetZIndex(dash, 1);
                    leftOffsetY += LeftContent.LineHeight;
                }
                var leftBg = new System.Windows.Shapes.Rectangle
                {
                    Fill = Theme.Instance.RemoveWord,
                    Height = leftOffsetY,
                    Width = 15
                };
                Canvas.SetTop(leftBg, 0);
                Canvas.SetLeft(leftBg, 0);
                this.FCanvas.Children.Add(leftBg);
            }

            double rightOffsetY = 0;
            if (RightContent.Visibility == Visibility.Visible)
            {
                for (int i = 0; i < rightCount; i++)
                {
                    var dash = new System.Windows.Shapes.Rectangle
                    {
                        Fill = Theme.Instance.ToolTipText,
                        Height = 1,
                        Width = 8
                    };
                    var bar = new System.Windows.Shapes.Rectangle
                    {
                        Fill = Theme.Instance.ToolTipText,
                        Height = 8,
                        Width = 1
                    };
                    Canvas.SetTop(dash, (RightContent.LineHeight - dash.Height) / 2 + leftOffsetY + rightOffsetY);
                    Canvas.SetLeft(dash, (15 - dash.Width) / 2);
                    Canvas.SetTop(bar, (RightContent.LineHeight - bar.Height) / 2 + leftOffsetY + rightOffsetY);
                    Canvas.SetLeft(bar, (15 - bar.Width) / 2);

                    this.FCanvas.Children.Add(dash);
                    this.FCanvas.Children.Add(bar);
                    Panel.SetZIndex(dash, 1);
                    Panel.SetZIndex(bar, 1);
                    rightOffsetY += RightContent.LineHeight;
                }
                var rightBg = new System.Windows.Shapes.Rectangle
                {
                    Fill = Theme.Instance.AddWord,
                    Height = rightOffsetY,
                    Width = 15
                };
                Canvas.SetTop(rightBg, leftOffsetY);
                Canvas.SetLeft(rightBg, 0);
                this.FCanvas.Children.Add(rightBg);
            }




        }
        private void ViewCommit_Click(object sender, RoutedEventArgs e)
        {
            // Raises null when no hunk is set; the subscriber handles opening the commit.
            ViewCommit?.Invoke(this, _currentHunk?.Commit.SHA);
        }
        private void ViewDiff_Click(object sender, RoutedEventArgs e)
        {
            ViewDiff?.Invoke(this, _currentHunk);
        }
        private void PrevCommit_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ChangeCommitAsync(false);
        }
        private void NextCommit_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ChangeCommitAsync(true);
        }
        private void Hyperlink_ToMail(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the mail handler through the shell; any failure is ignored, and the
                // tooltip is hidden either way.
                Process.Start("mailto:" + _currentHunk?.Author.Email);
            }
            catch { }
            _tip.Hide();
        }

        /// <summary>
        /// Next takes the cached next item, and previous without an index takes the first previous
        /// hunk. With a row index it takes the previous hunk whose cumulative row range contains
        /// it, the same walk as GetRightMarginPosition. A refresh runs only when a hunk was
        /// selected, and _processing is released before that refresh is awaited.
        /// </summary>
        async Task ChangeCommitAsync(bool next, int index = -1)
        {
            if (_processing)
            {
                return;
            }
            _processing = true;

            var item = _cache.Get(_currentHunk);

            var success = false;
            if (next)
            {
                if (item.HasNext)
                {
                    var n = item.NextItem;
                    SetHunk(n.Hunk, n.Content);
                    success = true;
                }
            }
            else
            {
                if (index == -1 && item.HasPrev)
                {
                    var n = item.PrevHunks.First();
                    SetHunk(n.Hunk, n.Content);
                    success = true;
                }
                else if (index != -1 && item.HasManyPrev)
                {
                    var total = 0;
                    foreach (var prev in item.PrevHunks)
                    {
                        var itemCount = prev.LineCount;
                        if (total <= index && index < total + itemCount)
                        {
                            SetHunk(prev.Hunk, prev.Content);
                            success = true;
                            break;
                        }
                        total += itemCount;
                    }
                }
            }
            _processing = false;

            if (success)
            {
                await UpdateAllAsync();
            }
        }

        private void CopyText(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                if (sender is TextBlock txt)
                {
                    // The text panels copy their raw stored texts rather than the rendered pieces;
                    // other TextBlocks copy their tooltip, then their Tag, then their Text, in
                    // that order of preference.
                    var str = txt.Name == nameof(LeftContent) ? _leftText :
                        (txt.Name == nameof(RightContent) ? _rightText :
                        (txt.ToolTip != null ? txt.ToolTip.ToString() :
                        (txt.Tag != null ? txt.Tag.ToString() : txt.Text))
                        );
                    if (_copiedText != str)
                    {
                        _copiedText = str;
                        Clipboard.SetDataObject(str);
                        // The status bar shows the copied text shortened by Utilities.SubStr to 30
                        // with "...", in quotes, followed by the localized VSPackage.Replicated
                        // text.
                        vsStatusbar.Value.SetText("\"" + Utilities.SubStr(str, 30, "...") + "\"" + VSPackage.Replicated);
                    }
                }
            }

        }
    }
}
