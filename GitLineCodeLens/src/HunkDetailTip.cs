using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using GitLineCodeLens.Themes;
using CalreTia.Git.Core;
using Microsoft.VisualStudio.Text.Editor;

namespace GitLineCodeLens
{
    /// <summary>
    /// The popup of a line's hunk details over a target element, in the theme's tooltip chrome. It
    /// opens on hover, or on Ctrl with the mouse on the target, and stays open while the mouse is on
    /// the target or on the popup.
    /// </summary>
    internal sealed class HunkDetailTip : IDisposable
    {
        private readonly FrameworkElement _target;
        private readonly IWpfTextView _view;
        private readonly GitRepository _repository;
        private readonly HunkDetail _detail;
        private readonly Border _chrome;
        private readonly Popup _popup;
        private readonly DispatcherTimer _openTimer;
        private readonly DispatcherTimer _closeTimer;
        private bool _isEnabled;

        /// <param name="hideOnLayoutChanged">True when the target moves with the text (the inline
        /// lens): scrolling or editing the view then closes the popup, which would otherwise stay
        /// where the target was.</param>
        public HunkDetailTip(FrameworkElement target, IWpfTextView view, GitRepository repository, bool hideOnLayoutChanged)
        {
            _target = target;
            _view = view;
            _repository = repository;
            _detail = new HunkDetail(view, this);
            _detail.ViewCommit += ViewCommit;
            _detail.ViewDiff += ViewDiff;

            _chrome = new Border
            {
                Child = _detail,
                BorderThickness = new Thickness(1),
                Effect = CreateShadow(),
            };
            _chrome.SetBinding(Border.BackgroundProperty, Theme.Instance.ToolTip.Binding);
            _chrome.SetBinding(TextElement.ForegroundProperty, Theme.Instance.ToolTipText.Binding);
            _chrome.SetBinding(Border.BorderBrushProperty, Theme.Instance.ToolTipBorder.Binding);
            _chrome.SetBinding(Border.CornerRadiusProperty, Theme.Instance.ToolTipRadius.Binding);
            // The margin leaves room for the shadow; the placement callbacks take it back off.
            _chrome.SetBinding(FrameworkElement.MarginProperty, Theme.Instance.ToolTipMargin.Binding);
            var hyperlink = new Style(typeof(Hyperlink));
            hyperlink.Setters.Add(new Setter(TextElement.ForegroundProperty, Theme.Instance.ToolTipHyperlinkText.Binding));
            // A focused link would take keyboard focus out of the view (the popup is a window of its
            // own): the view's focus loss then clears the line, hides the popup and cancels Prev/Next.
            hyperlink.Setters.Add(new Setter(ContentElement.FocusableProperty, false));
            _chrome.Resources.Add(typeof(Hyperlink), hyperlink);

            _popup = new Popup
            {
                Child = _chrome,
                PlacementTarget = target,
                Placement = PlacementMode.Custom,
                AllowsTransparency = true,
                StaysOpen = true,
            };

            _openTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            _openTimer.Tick += OpenTimerTick;
            _closeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _closeTimer.Tick += CloseTimerTick;

            _target.MouseEnter += TargetMouseEnter;
            _target.MouseLeave += MouseLeave;
            _chrome.MouseLeave += MouseLeave;
            _view.VisualElement.PreviewKeyDown += ViewPreviewKeyDown;
            if (hideOnLayoutChanged)
                _view.LayoutChanged += ViewLayoutChanged;
        }

        /// <summary>
        /// The popup opens only while this is true; turning it off closes it.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                if (!value)
                    Hide();
            }
        }

        /// <summary>
        /// True: the popup opens when the mouse rests on the target. False: when Ctrl is pressed
        /// with the mouse on the target.
        /// </summary>
        public bool IsHoverShow { get; set; }

        public CustomPopupPlacementCallback CustomPopupPlacementCallback
        {
            get => _popup.CustomPopupPlacementCallback;
            set => _popup.CustomPopupPlacementCallback = value;
        }

        public void InitHunk(GitLineHunk hunk, string lineText)
        {
            _detail.InitHunk(hunk, lineText);
        }

        public void Hide()
        {
            _openTimer.Stop();
            _closeTimer.Stop();
            _popup.IsOpen = false;
        }

        private DropShadowEffect CreateShadow()
        {
            var shadow = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Direction = 270 };
            BindingOperations.SetBinding(shadow, DropShadowEffect.ColorProperty, Theme.Instance.ToolTipShadow.Binding);
            BindingOperations.SetBinding(shadow, DropShadowEffect.OpacityProperty, Theme.Instance.ToolTipShadowOpacity.Binding);
            return shadow;
        }

        private void Open()
        {
            _openTimer.Stop();
            if (!_isEnabled || _popup.IsOpen)
                return;
            int maxWidth = Theme.Instance.MaxWidth;
            _chrome.MaxWidth = maxWidth > 0 ? maxWidth : double.PositiveInfinity;
            _popup.IsOpen = true;
        }

        private void TargetMouseEnter(object sender, MouseEventArgs e)
        {
            _closeTimer.Stop();
            if (!IsHoverShow && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                Open();
            else if (IsHoverShow)
                _openTimer.Start();
        }

        private void OpenTimerTick(object sender, EventArgs e)
        {
            if (_target.IsMouseOver)
                Open();
            else
                _openTimer.Stop();
        }

        private void ViewPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsHoverShow && (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) && _target.IsMouseOver)
                Open();
        }

        private void MouseLeave(object sender, MouseEventArgs e)
        {
            _openTimer.Stop();
            if (_popup.IsOpen)
                _closeTimer.Start();
        }

        private void CloseTimerTick(object sender, EventArgs e)
        {
            _closeTimer.Stop();
            if (!_target.IsMouseOver && !_chrome.IsMouseOver)
                _popup.IsOpen = false;
        }

        private void ViewLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            Hide();
        }

        private void ViewCommit(object sender, string id)
        {
            Hide();
            _repository.ViewCommit(id);
        }

        private void ViewDiff(object sender, GitLineHunk hunk)
        {
            Hide();
            _repository.ViewDiff(hunk);
        }

        public void Dispose()
        {
            Hide();
            _detail.ViewCommit -= ViewCommit;
            _detail.ViewDiff -= ViewDiff;
            _target.MouseEnter -= TargetMouseEnter;
            _target.MouseLeave -= MouseLeave;
            _chrome.MouseLeave -= MouseLeave;
            _view.VisualElement.PreviewKeyDown -= ViewPreviewKeyDown;
            _view.LayoutChanged -= ViewLayoutChanged;
        }
    }
}
