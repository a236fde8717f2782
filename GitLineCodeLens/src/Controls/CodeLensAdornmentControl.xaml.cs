/*
 * A WPF control that shows the inline blame text, and optionally an avatar, beside an editor line.
 * Its public properties pass through to a bound model, so the XAML bindings follow every change.
 * UpdateUI copies the editor's default font, measures the text, sets the avatar geometry and the
 * overall Size, and then applies the width animation. Callers fill Text and CurrentHunk first and
 * call UpdateUI afterwards. ClearAll resets the control to an empty state.
 */
using GitLineCodeLens.Models;
using CalreTia.Git.Core;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace GitLineCodeLens.Controls {
    /// <summary>
    /// Interaction logic for CodeLensAdornmentControl.xaml
    /// </summary>
    public partial class CodeLensAdornmentControl : System.Windows.Controls.UserControl {
        private readonly CodeLensAdornmentModel _model;
        private readonly IWpfTextView _view;

        public string Text {
            get => _model.Text.Value;
            set => _model.Text.Value = value;
        }

        public Visibility AvatarVisibility {
            get => _model.AvatarVisibility.Value;
            set => _model.AvatarVisibility.Value = value;
        }

        public double LineSpace {
            get => _model.LineSpace.Value;
            set => _model.LineSpace.Value = value;
        }

        public Size Size {
            get;
            private set;
        }

        public GitLineHunk CurrentHunk {
            get;
            set;
        }

        /// <summary>
        /// This is false in only two cases: the text is non-empty and the hunk has a commit, or the
        /// text is non-empty, the hunk is null and uncommitted information is not being hidden. An
        /// empty text or a hunk without a commit is always invalid.
        /// </summary>
        public bool InvalidHunk {
            get {
                if (CurrentHunk == null || CurrentHunk.Commit != null) {
                    if (!string.IsNullOrEmpty(Text)) {
                        return CurrentHunk == null && Utilities.Options.HideUncommitInformation;
                    }
                }
                return true;
            }
        }

        internal CodeLensAdornmentControl(IWpfTextView view) {
            _model = new CodeLensAdornmentModel();
            // The DataContext is set before InitializeComponent, so the XAML bindings resolve
            // against the model from the start.
            DataContext = _model;
            InitializeComponent();
            _view = view;
        }

        private void ApplyAnimation(double width) {
            if (!Utilities.Options.InlineBlameAnimateEnable) {
                textBlock.Width = width;
                return;
            }

            DoubleAnimation animation = new DoubleAnimation {
                From = 0,
                To = width,
                Duration = TimeSpan.FromMilliseconds(Utilities.AnimationDuration),
                FillBehavior = FillBehavior.HoldEnd
            };
            // Passing null first removes any animation already running on Width, so the new one
            // restarts cleanly from 0.
            textBlock.BeginAnimation(WidthProperty, null);
            textBlock.BeginAnimation(WidthProperty, animation);
        }

        public void ClearAvatar() {
            AvatarVisibility = Visibility.Collapsed;
            _model.AvatarSource.Value = null;
        }

        public void ClearAll() {
            ClearAvatar();
            CurrentHunk = null;
            Text = null;
        }

        public void UpdateUI() {
            if (!Utilities.Options.ShowAvatarInLine) {
                AvatarVisibility = Visibility.Collapsed;
            }
            var runFormat = _view.FormattedLineSource.DefaultTextProperties;
            // NaN returns the text block to automatic width before it is measured and animated
            // again.
            textBlock.Width = double.NaN;
            textBlock.FontFamily = runFormat.Typeface.FontFamily;
            textBlock.FontWeight = runFormat.Typeface.Weight;
            textBlock.FontStretch = runFormat.Typeface.Stretch;
            textBlock.FontStyle = runFormat.Typeface.Style;
            textBlock.FontSize = runFormat.FontRenderingEmSize;
            textBlock.LineHeight = _view.LineHeight;
            var size = Utilities.MeasureTextReliable(runFormat.Typeface, textBlock.Text, textBlock.FontSize, _view.LineHeight, Microsoft.VisualStudio.Utilities.DpiAwareness.GetDpiXScale(_view.VisualElement));
            if (Utilities.Options.ShowAvatarInLine) {
                // The avatar scales with the line height. For example, with LineHeight 20 and
                // LineSpace 1, the avatar is 18, the radius is 10 (which gives a circle), the
                // border is 20, and Size is text width + 24 by 20.
                var lineSpace = (_view.LineHeight / LineSpace);
                _model.AvatarSize.Value = lineSpace - 2;
                _model.AvatarRadius.Value = new CornerRadius(lineSpace / 2);
                _model.AvatarBorderSize.Value = lineSpace;
                Size = new Size(
                    size.Width + lineSpace + 4,
                    lineSpace);
            } else {
                Size = new Size(size.Width, size.Height);
            }
            ApplyAnimation(size.Width);
        }

        public void UpdateAvatar(byte[] data, System.Threading.CancellationToken cancellationToken) {
            if (!Utilities.Options.ShowAvatarInLine)
                return;
            _model.AvatarSource.Value = data;
            // Null data hides the avatar instead of showing an empty frame.
            _model.AvatarVisibility.Value = data == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
