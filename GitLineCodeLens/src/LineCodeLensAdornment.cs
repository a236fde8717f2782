/*
 * Shows an inline blame label at the end of the caret line in a WPF text view. Its data comes from
 * a per-view hunk model and a repository, both looked up through the controller. The model's hunk,
 * line and avatar events are ignored while inline blame is off. A hunk change sets the label text
 * and the detail tip, places the control in the adornment layer, then positions it. Placement
 * tries the caret line, then the neighbouring lines, and finally falls back to the caret line even
 * if the label overflows the viewport.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GitLineCodeLens.Controllers;
using GitLineCodeLens.Controls;
using GitLineCodeLens.Core;
using GitLineCodeLens.Enums;
using GitLineCodeLens.Extensions;
using GitLineCodeLens.Models;
using GitLineCodeLens.Options;
using GitLineCodeLens.Themes;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using CalreTia.Git.Core;

namespace GitLineCodeLens
{
    /// <summary>
    /// The creating listener discards the reference, so the instance stays reachable only through
    /// the handlers it subscribes in InitOptions.
    /// </summary>
    internal sealed class LineCodeLensAdornment
    {
        /// <summary>
        /// Holds at most one adornment, the label control, because the only add is preceded by
        /// RemoveAllAdornments.
        /// </summary>
        private readonly IAdornmentLayer _layer;
        /// <summary>
        /// Reports the right edges of other line adornments so the label can be pushed past them;
        /// its LayoutUpdated event triggers repositioning.
        /// </summary>
        private readonly ILineAdornmentLayer _lineLayer;
        private readonly IWpfTextView _view;
        private readonly GitRepository _repository;
        /// <summary>
        /// Detail popup for the label; it is enabled only after UpdateText receives a hunk that has
        /// a commit.
        /// </summary>
        private readonly HunkDetailTip _tip;
        private readonly ViewHunkModel _model;
        private readonly CodeLensAdornmentControl _codeLens;
        /// <summary>
        /// Mirrors the InlineBlameEnable option; every model event handler returns early while it
        /// is false.
        /// </summary>
        private bool _enabled;

        public LineCodeLensAdornment(IWpfTextView view)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _model = Controller.ViewHunk.GetView(view);
            _layer = view.GetAdornmentLayer("CodeLensAdornment");
            _lineLayer = new LineAdornmentLayer(view);
            _repository = Controller.Repository.GetRepository(view);

            _codeLens = new CodeLensAdornmentControl(_view);
            // The tip starts disabled, and its placement callback decides whether it opens below
            // or above the label.
            _tip = new HunkDetailTip(_codeLens, view, _repository, true)
            {
                IsEnabled = false,
                IsHoverShow = Utilities.Options.InlineBlameTriggerMode == TriggerMode.MouseHover,
                CustomPopupPlacementCallback = CustomPopupPlacementCallback
            };
            // Runs last because it configures _codeLens and subscribes handlers that use every
            // field set above.
            InitOptions();
        }

        private void AvatarChanged(byte[] data, CancellationToken token)
        {
            if (!_enabled)
                return;
            // A newer request may cancel this one, so the token check drops stale avatar data.
            if (!token.IsCancellationRequested)
                _codeLens.UpdateAvatar(data, token);
        }

        private void LineHunkChanged(GitLineHunk lineHunk, CancellationToken token)
        {
            if (!_enabled)
                return;
            // A cancelled token means a newer hunk is pending, so this result is discarded instead
            // of drawn.
            if (!token.IsCancellationRequested)
                UpdateText(lineHunk, token);
        }

        private void InitOptions()
        {
            _enabled = Utilities.Options.InlineBlameEnable;
            // Closed removes this subscription and the view-option one, but not the model
            // subscriptions below.
            Utilities.Options.PropertyChanged += SettingChanged;
            _model.LineHunkChanged += LineHunkChanged;
            _model.LineUpdated += LineUpdated;
            _model.AvatarChanged += AvatarChanged;

            _codeLens.AvatarVisibility = Visibility.Collapsed;
            // Line spacing is copied so the label's height follows the editor's rows;
            // OptionChanged keeps it current.
            _codeLens.LineSpace = _view.Options.GetLineSpacing();
            _view.Options.OptionChanged += OptionChanged;

            _lineLayer.LayoutUpdated += LineAdornmentLayoutUpdated;
            _view.Closed += Closed;
        }

        private void OptionChanged(object sender, EditorOptionChangedEventArgs e)
        {
            if (e.OptionId == "TextView/LineSpacing")
            {
                _codeLens.LineSpace = _view.Options.GetLineSpacing();
            }
        }

        private void Closed(object s, EventArgs e)
        {
            _tip?.Dispose();
            Utilities.Options.PropertyChanged -= SettingChanged;
            _view.Options.OptionChanged -= OptionChanged;
            _lineLayer?.Dispose();
        }

        private void LineAdornmentLayoutUpdated(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        /// <summary>
        /// Returns candidate placements in preference order; WPF uses the first one that fits on
        /// screen.
        /// </summary>
        private CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            var left = Theme.Instance.ToolTipMargin.Value.Left;
            var top = Theme.Instance.ToolTipMargin.Value.Top - 1;
            var bottom = Theme.Instance.ToolTipMargin.Value.Bottom - 1;
            // DPI scale times zoom percent; at a DPI scale of 1.5 and zoom 100 this gives 1.5, so
            // the theme margins scale with the rendered text.
            var zoom = _view.VisualElement.GetDpiXScale() * _view.ZoomLevel / 100;
            var m = Mouse.GetPosition(Application.Current.MainWindow);
            var v = Mouse.GetPosition(_codeLens);
            var h = Application.Current.MainWindow.ActualHeight;
            var p1 = new CustomPopupPlacement
            {
                PrimaryAxis = PopupPrimaryAxis.Vertical,
                Point = new Point(-left * zoom, -popupSize.Height + bottom * zoom)
            };
            var p2 = new CustomPopupPlacement
            {
                PrimaryAxis = PopupPrimaryAxis.Vertical,
                Point = new Point(-left * zoom, targetSize.Height - top * zoom)
            };

            // m.Y - v.Y is the label's top in main-window coordinates, so y is the room from there
            // to the window bottom; with h = 800 and the label top at 700, y = 100, so only p1
            // (above) is offered.
            var y = h - (m.Y - v.Y);
            // Below (p2) is tried first only when y exceeds both 184 and the popup height;
            // otherwise the tip opens above.
            return y > 184 && y > popupSize.Height ? new[] { p2, p1 } : new[] { p1 };
        }

        private void SettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is GitBlameOptions o)
                switch (e.PropertyName)
                {
                    case nameof(GitBlameOptions.InlineBlameEnable):
                        _enabled = o.InlineBlameEnable;
                        // Disabling removes the label at once; enabling shows nothing until the
                        // model raises its next event.
                        if (!_enabled) _layer.RemoveAllAdornments();

                        break;
                    case nameof(GitBlameOptions.InlineBlameFormat):
                    case nameof(GitBlameOptions.HideUncommitInformation):
                    case nameof(GitBlameOptions.ShowAvatarInLine):
                        // These options change the label's content, so the model is asked to
                        // refresh the line and raise its events again.
                        _model.RefreshLine();
                        break;
                    case nameof(GitBlameOptions.InlineBlameTriggerMode):
                        _tip.IsHoverShow = o.InlineBlameTriggerMode == TriggerMode.MouseHover;
                        break;
                }
        }

        private void LineUpdated(LineActions action)
        {
            if (!_enabled) return;
            // Both Clear and LineNumber remove the label and hide the tip.
            if (action == LineActions.Clear || action == LineActions.LineNumber)
            {
                ClearAll();
            }
            else if (action == LineActions.Update)
            {
                // UpdateAdornment runs first so the control is in the layer before UpdatePosition,
                // which returns early for an invisible control.
                UpdateAdornment();
                UpdatePosition();
            }
        }

        private void UpdateText(GitLineHunk hunk, CancellationToken cancellationToken)
        {
            // The caret line's text is read before any early return and is later handed to the tip
            // with the hunk.
            var current = _view.Selection.ActivePoint.Position;
            var line = _view.TextSnapshot.GetLineFromPosition(current).GetText();

            _tip.Hide();
            if (!_repository.Loaded)
            {
                ClearAll();
                return;
            }

            if (hunk != null)
            {
                // A hunk without a commit shows nothing; a null hunk means uncommitted text and is
                // handled below.
                if (hunk.Commit != null)
                {
                    _tip.IsEnabled = true;
                    DrawText(Utilities.TextFormat(hunk, Utilities.Options.InlineBlameFormat, _repository.CurrentEmail));
                    _tip.InitHunk(hunk, line);
                    _codeLens.CurrentHunk = hunk;
                }
                else
                {
                    _codeLens.CurrentHunk = null;
                    ClearAll();
                }
            }
            else
            {
                _codeLens.CurrentHunk = null;
                _tip.IsEnabled = false;
                // Uncommitted lines show a fixed label with no avatar unless the option hides
                // them.
                if (Utilities.Options.HideUncommitInformation)
                {
                    ClearAll();
                }
                else
                {
                    DrawText(VSPackage.Uncommitted);
                    _codeLens.ClearAvatar();
                }
            }

            UpdateAdornment();
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            // Nothing is moved while the label has no valid hunk, is not shown, or the model has
            // no line.
            if (_codeLens.InvalidHunk || !_codeLens.IsVisible || _model.LineNumber == -1) return;
            var line = _view.GetSelectionLineEndBounds();
            var size = _codeLens.Size;

            // space1 is the gap after the line text; it drops to 31 when another line adornment
            // extends past the text. space2 stays zero.
            var space1 = 62;
            var space2 = 0;

            var (lineRight, prevLineRight, nextLineRight) = _lineLayer.GetLayerRights(_model.LineNumber);

            // Widens the line bounds to cover the other adornment so the label starts after it.
            if (lineRight > line.Right)
            {
                line.Width += lineRight - line.Right;
                space1 = 31;
            }

            // Fits on the caret line: with viewport 0–1000, line right 600 and label width 300,
            // left = min(700, 662) = 662.
            if (_view.ViewportLeft + _view.ViewportWidth >= line.Right + size.Width + space2)
            {
                Canvas.SetTop(_codeLens, line.Top);
                Canvas.SetLeft(_codeLens,
                    Math.Min(_view.ViewportLeft + _view.ViewportWidth - size.Width, line.Right + space1 + space2));
            }
            else
            {
                // The neighbour lines are clamped into the file, so the first and last lines
                // read their own bounds and the checks below reject them.
                var prevLine = _view.GetLineEndBounds(Math.Max(_model.LineNumber - 1, 0));

                // The previous line is widened the same way when an adornment extends past its
                // text.
                if (prevLineRight > prevLine.Right)
                {
                    prevLine.Width += prevLineRight - prevLine.Right;
                    space1 = 31;
                }

                // The previous line is used, right-aligned in the viewport, only if it exists and
                // the label fits after its end.
                if (_view.ViewportLeft + _view.ViewportWidth >= prevLine.Right + size.Width + space2 &&
                    _model.LineNumber - 1 >= 0)
                {
                    Canvas.SetTop(_codeLens, prevLine.Top);
                    Canvas.SetLeft(_codeLens, _view.ViewportLeft + _view.ViewportWidth - size.Width);
                }
                else
                {
                    var nextLine = _view.GetLineEndBounds(Math.Min(_model.LineNumber + 1, _view.TextSnapshot.LineCount - 1));

                    // The next line is widened the same way when an adornment extends past its
                    // text.
                    if (nextLineRight > nextLine.Right)
                    {
                        nextLine.Width += nextLineRight - nextLine.Right;
                        space1 = 31;
                    }

                    // The next line is tried last, right-aligned in the viewport, under the same
                    // fit check.
                    if (_view.ViewportLeft + _view.ViewportWidth >= nextLine.Right + size.Width + space2
                        && _model.LineNumber + 1 < _view.VisualSnapshot.LineCount)
                    {
                        Canvas.SetTop(_codeLens, nextLine.Top);
                        Canvas.SetLeft(_codeLens, _view.ViewportLeft + _view.ViewportWidth - size.Width);
                    }
                    else
                    {
                        // Nothing fits, so the label sits after the caret line and overflows the
                        // viewport's right edge.
                        Canvas.SetTop(_codeLens, line.Top);
                        Canvas.SetLeft(_codeLens, line.Right + space1 + space2);
                    }
                }
            }
        }

        private void DrawText(string text)
        {
            _codeLens.Text = text;
            _codeLens.UpdateUI();
        }

        /// <summary>
        /// Adds the control only when it is not yet shown; once shown, it is only removed when the
        /// selection leaves the viewport.
        /// </summary>
        private void UpdateAdornment()
        {
            if (!_enabled) return;
            if (!_codeLens.IsVisible)
            {
                if (_model.LineNumber == -1 || _codeLens.InvalidHunk)
                    return;

                if (!_view.AreSelectionInViewport()) return;
                var current = _view.Selection.ActivePoint.Position;
                var line = _view.TextSnapshot.GetLineFromPosition(current);

                _layer.RemoveAllAdornments();
                // Text-relative placement over the caret line's extent makes the label move with
                // the text when the view scrolls.
                _layer.AddAdornment(AdornmentPositioningBehavior.TextRelative, line.Extent, null, _codeLens, null);
            }
            else
            {
                if (!_view.AreSelectionInViewport())
                {
                    _layer.RemoveAllAdornments();
                }
            }
        }

        /// <summary>
        /// Resets the tip, the control and the layer, so no label or popup remains.
        /// </summary>
        private void ClearAll()
        {
            _tip.IsEnabled = false;
            _tip.Hide();
            _codeLens.ClearAll();
            _layer.RemoveAllAdornments();
        }
    }
}
