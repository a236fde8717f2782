/*
 * Shows a one-line blame summary for the caret's line in a strip at the bottom of a WPF text view,
 * with a hover tip that gives hunk details. The constructor gets a per-view hunk model and
 * repository from the controllers, then subscribes to the model's events and to option changes.
 * Each model handler returns early while the MarginBlameEnable option is off. UpdateText chooses
 * between a committed hunk's formatted text with the tip enabled, the uncommitted text, or
 * collapsing the strip through Clear. Closing the view disposes the margin.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using GitLineCodeLens.Controllers;
using GitLineCodeLens.Controls;
using GitLineCodeLens.Core;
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
    internal class BottomMargin : IWpfTextViewMargin
    {
        public const string MarginName = "CodeLensBottomMargin";

        private readonly IWpfTextView _view;
        private readonly GitRepository _repository;
        private readonly IWpfTextViewMargin _marginContainer;
        private readonly HunkDetailTip _tip;
        private readonly ViewHunkModel _model;
        private readonly BottomMarginControl _marginControl;

        /// <summary>
        /// Mirrors the MarginBlameEnable option: read once in InitOptions, updated by
        /// SettingChanged, and checked first by every model event handler.
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// Makes Dispose idempotent, so a second call after the view's Closed event does nothing.
        /// </summary>
        private bool _disposed;

        public BottomMargin(IWpfTextView view, IWpfTextViewMargin marginContainer)
        {
            _view = view;
            _marginContainer = marginContainer;
            _marginControl = new BottomMarginControl();
            _model = Controller.ViewHunk.GetView(_view);
            _repository = Controller.Repository.GetRepository(_view);
            // The tip starts disabled and is enabled only by UpdateText when the hunk has a
            // commit; the placement callback puts it above the strip.
            _tip = new HunkDetailTip(_marginControl, _view, _repository, false)
            {
                IsEnabled = false,
                IsHoverShow = true,
                CustomPopupPlacementCallback = CustomPopupPlacementCallback
            };
            InitOptions();

        }

        private void LineUpdated(LineActions action)
        {
            if (!_enabled) return;

            // Only the Clear action changes the strip; any other action is ignored here.
            if (action == LineActions.Clear)
            {
                Clear();

            }
        }

        private void LineHunkChanged(GitLineHunk lineHunk, CancellationToken token)
        {
            if (!_enabled) return;

            // A cancelled token drops this result and leaves the strip as it is.
            if (token.IsCancellationRequested)
            {
                return;
            }

            UpdateText(lineHunk, token);
        }


        private void InitOptions()
        {
            Utilities.Options.PropertyChanged += SettingChanged;
            _model.LineHunkChanged += LineHunkChanged;
            _model.AvatarChanged += AvatarChanged;
            _model.LineUpdated += LineUpdated;
            _enabled = Utilities.Options.MarginBlameEnable;

            // Collapsed until a hunk arrives, so the strip takes no space before there is text to
            // show.
            _marginControl.Visibility = Visibility.Collapsed;
            // One-way binding of Height to the container's ActualHeight, so the control follows
            // the container's height as it changes.
            var binding = new Binding(nameof(FrameworkElement.ActualHeight))
            {
                Mode = BindingMode.OneWay,
                Source = _marginContainer.VisualElement
            };
            _marginControl.SetBinding(FrameworkElement.HeightProperty, binding);
            _view.Closed += Closed;
        }

        private void AvatarChanged(byte[] data, CancellationToken token)
        {
            if (!_enabled) return;

            if (token.IsCancellationRequested)
            {
                return;
            }

            _marginControl.AvatarSource = data;
        }

        private void SettingChanged(object? sender, PropertyChangedEventArgs args)
        {
            if (sender is GitBlameOptions options)
            {
                switch (args.PropertyName)
                {
                    case nameof(GitBlameOptions.MarginBlameEnable):

                        // Turning the option off collapses the strip at once; turning it on
                        // requests no refresh, so the strip stays hidden until the next model
                        // event.
                        _enabled = options.MarginBlameEnable;
                        if (!_enabled)
                        {
                            _marginControl.Visibility = Visibility.Collapsed;
                            return;
                        }
                        break;

                    case nameof(GitBlameOptions.MarginBlameFormat):
                        if (_enabled)
                        {
                            // A new format only matters while enabled; RefreshLine asks the model
                            // to run the current line through its events again so the text is
                            // re-rendered.
                            _model.RefreshLine();
                        }
                        break;
                    default:
                        return;

                }

            }

        }

        /// <summary>
        /// Places the popup above the strip. x is minus the theme's left tooltip margin times the
        /// DPI scale, and y is minus the popup height plus (bottom margin − 1) times the scale.
        /// Example: height 80, bottom 5, left 4, scale 1.5 gives x = −6 and y = −80 + 4 × 1.5 =
        /// −74.
        /// </summary>
        private CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            var scale = Microsoft.VisualStudio.Utilities.DpiAwareness.GetDpiXScale(_view.VisualElement);
            var delta = Theme.Instance.ToolTipMargin.Value.Bottom; delta--;
            return new[]
            {
                new CustomPopupPlacement(
                    new Point(-Theme.Instance.ToolTipMargin.Value.Left * scale,
                        -popupSize.Height + delta * scale),
                    PopupPrimaryAxis.Vertical)
            };
        }

        private void Closed(object s, EventArgs e)
        {
            Dispose();
        }

        private void UpdateText(GitLineHunk? hunk, CancellationToken cancellationToken)
        {
            // The tip is disabled and hidden first, so a tip for the previous line never stays
            // open while the new line is processed.
            _tip.IsEnabled = false;
            _tip.Hide();
            // The full text of the caret's line is handed to the tip through InitHunk.
            var cur = _view.Selection.ActivePoint.Position;
            var line = _view.TextSnapshot.GetLineFromPosition(cur);
            var currentText = line.GetText();
            // A file whose repository is not loaded shows nothing, as in the inline lens.
            if (!_repository.Loaded)
            {
                Clear();
                return;
            }

            // A null hunk means the line has no commit yet and uses the Uncommitted resource
            // string, or empty if it is null; otherwise the hunk is formatted with the user's
            // template and the repository's current email.
            var currentTextLine =
                hunk == null
                    ? VSPackage.Uncommitted ?? ""
                    : hunk.TextFormat(Utilities.Options.MarginBlameFormat, _repository.CurrentEmail);


            if (hunk != null)
            {
                if (hunk.Commit != null)
                {
                    _tip.IsEnabled = true;
                    _tip.InitHunk(hunk, currentText);
                    _marginControl.Text = currentTextLine;
                    _marginControl.Visibility = Visibility.Visible;

                    return;
                }

                // A hunk whose Commit is null collapses the strip instead of showing its text.
                Clear();
                return;
            }
            _tip.IsEnabled = false;

            // With HideUncommitInformation set, uncommitted lines collapse the strip instead of
            // showing the uncommitted text.
            if (Utilities.Options.HideUncommitInformation)
            {
                Clear();
                return;
            }

            _marginControl.Text = currentTextLine;
            _marginControl.Visibility = Visibility.Visible;
        }

        private void Clear()
        {
            _tip.IsEnabled = false;

            _marginControl.Text = "";
            _marginControl.Visibility = Visibility.Collapsed;


        }

        #region IWpfTextViewMargin Members

        public FrameworkElement VisualElement
        {
            get
            {

                return _marginControl;
            }
        }

        /// <summary>
        /// Falls back to 0 when there is no control.
        /// </summary>
        public double MarginSize => _marginControl?.ActualHeight ?? 0d;

        /// <summary>
        /// Always true; showing and hiding are done through the control's Visibility instead.
        /// </summary>
        public bool Enabled => true;

        #endregion


        #region IDisposable Members



        /// <summary>
        /// Disposes the tip and detaches from the shared options object's PropertyChanged event.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _tip?.Dispose();
            Utilities.Options.PropertyChanged -= SettingChanged;
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Returns this margin only when the name equals MarginName, ignoring case; any other name
        /// gives null.
        /// </summary>
        public ITextViewMargin GetTextViewMargin(string marginName)
            => string.Equals(marginName, MarginName, StringComparison.OrdinalIgnoreCase) ? this : null;
    }
}
