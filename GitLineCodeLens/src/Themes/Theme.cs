/*
 * Defines theme resource keys for three Visual Studio color categories and fills a shared
 * ThemeModel with the colors, sizes and spacing used for blame tooltips and inline text.
 * Theme.Update must run on the UI thread; it asks a fresh VSThemeService for each color, with
 * fixed RGB defaults as fallbacks, then sets fixed layout values. On versions above 17 it then
 * applies Update2026, whose values replace some earlier ones, and only after that derives the
 * markdown backdrop and shadow opacity from the final tooltip text color, so that step has to stay
 * last.
 */
using System.Windows;
using System.Windows.Media;

using GitLineCodeLens.Models;
using Microsoft.VisualStudio.PlatformUI;

namespace GitLineCodeLens.Themes
{
    /// <summary>
    /// Each key pairs a category GUID with an entry name and a foreground or background choice;
    /// this one is read by Update2026 as the tooltip text color.
    /// </summary>
    internal class ToolTipsColors
    {
        public static readonly System.Guid Category = new System.Guid(0xa9a5637f, 0xb2a8, 0x422e, 0x8f, 0xb5, 0xdf, 0xb4, 0x62, 0x5f, 0x01, 0x11);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey PlainText = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "Plain Text", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.ForegroundColor);
    }

    internal class TextEditorTextManagerItemsColors
    {
        public static readonly System.Guid Category = new System.Guid(0x58e96763, 0x1d3b, 0x4e05, 0xb6, 0xba, 0xff, 0x71, 0x15, 0xfd, 0x0b, 0x7b);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey PlainText = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "Plain Text", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.ForegroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey PlainTextBackground = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "Plain Text", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.BackgroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey SelectedText = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "Selected Text", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.ForegroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey SelectedTextBackground = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "Selected Text", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.BackgroundColor);
    }

    /// <summary>
    /// Each diff entry name yields two keys: the foreground one, used for text or word borders, and
    /// the background one, used for fills.
    /// </summary>
    internal class TextEditorMEFItemsColors
    {
        public static readonly System.Guid Category = new System.Guid(0x75a05685, 0x00a8, 0x4ded, 0xba, 0xe5, 0xe7, 0xa5, 0x0b, 0xfa, 0x92, 0x9a);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey RemoveLineText = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "deltadiff.remove.line", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.ForegroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey RemoveLine = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "deltadiff.remove.line", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.BackgroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey AddLineText = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "deltadiff.add.line", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.ForegroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey AddLine = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "deltadiff.add.line", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.BackgroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey RemoveWordBorder = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "deltadiff.remove.word", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.ForegroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey RemoveWord = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "deltadiff.remove.word", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.BackgroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey AddWordBorder = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "deltadiff.add.word", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.ForegroundColor);

        public static readonly Microsoft.VisualStudio.Shell.ThemeResourceKey AddWord = new Microsoft.VisualStudio.Shell.ThemeResourceKey(Category, "deltadiff.add.word", Microsoft.VisualStudio.Shell.ThemeResourceKeyType.BackgroundColor);
    }

    internal class Theme
    {
        /// <summary>
        /// Update changes properties on the model returned by Instance through SetValue calls
        /// rather than assigning a new model.
        /// </summary>
        private static readonly CalreTia.Git.Core.SafeLazy<ThemeModel> _theme = new CalreTia.Git.Core.SafeLazy<ThemeModel>(() => { return new ThemeModel(); });

        public static GitLineCodeLens.Models.ThemeModel Instance => _theme.Value;

        public static void Update()
        {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread(nameof(Update));

            var service = new VSThemeService();

            // A user color from the options wins; the theme lookup below runs only when
            // FromHexColor returns null.
            var textColor = Utilities.FromHexColor(Utilities.Options.InlineBlameTextColor);
            if (textColor == null)
            {
                // The gray default applies only if the editor appearance has no color for the key
                // and the themed color has zero red, green and blue with no entry in the current
                // theme.
                service.EditorUpdate(Instance.IndicatorText, CodeLensColors.IndicatorText, Color.FromRgb(0x99, 0x99, 0x99));
            }
            else
            {
                Instance.IndicatorText.SetValue(textColor.Value);
            }

            service.EditorUpdate(Instance.BottomBlame, EnvironmentColors.ScrollBarBackgroundColorKey);
            service.EditorUpdate(Instance.BottomBlameText, EnvironmentColors.ToolWindowTextColorKey);

            // ToolTips
            service.Update(Instance.ToolTip, EnvironmentColors.ToolTipColorKey);
            service.Update(Instance.ToolTipText, EnvironmentColors.ToolTipTextColorKey);
            service.Update(Instance.ToolTipBorder, EnvironmentColors.ToolTipBorderColorKey);
            service.Update(Instance.ToolTipHyperlinkText, EnvironmentColors.PanelHyperlinkColorKey);

            service.EditorUpdate(Instance.AddLineText, EnvironmentColors.ToolWindowTextColorKey);
            service.EditorUpdate(Instance.RemoveLineText, EnvironmentColors.ToolWindowTextColorKey);

            // EditorMEFItemsColors
            service.Update(Instance.AddLine, TextEditorMEFItemsColors.AddLine, Color.FromRgb(0xEB, 0xF1, 0xDD));
            service.Update(Instance.RemoveLine, TextEditorMEFItemsColors.RemoveLine, Color.FromRgb(0xFF, 0xCC, 0xCC));

            service.Update(Instance.AddWord, TextEditorMEFItemsColors.AddWord, Color.FromRgb(0xD7, 0xE3, 0xBC));
            service.Update(Instance.AddWordBorder, TextEditorMEFItemsColors.AddWordBorder, Color.FromRgb(0x76, 0x92, 0x3C));
            service.Update(Instance.RemoveWord, TextEditorMEFItemsColors.RemoveWord, Color.FromRgb(0xFF, 0x99, 0x99));
            service.Update(Instance.RemoveWordBorder, TextEditorMEFItemsColors.RemoveWordBorder, Color.FromRgb(0xFF, 0x66, 0x66));

            // MaxWidth is 38% of the primary screen's working-area width, truncated: a
            // 1920-pixel-wide area gives 729.6, stored as 729.
            Instance.MaxWidth.SetValue((int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width * 0.38));
            Instance.ToolTipRadius.SetValue(new CornerRadius(2));
            // Base sizes and spacing; Update2026 overwrites the radius, font size, padding and
            // margin when it runs.
            Instance.BottomBlameFontSize.SetValue(11);
            Instance.BottomPadding.SetValue(new Thickness(0, 0, 0, 0));
            Instance.ToolTipMargin.SetValue(new Thickness());

            // Must run after the base values above so its overrides are the ones kept, and before
            // the lines below that read ToolTipText.
            if (Utilities.Version > 17)
                Update2026(service);

            var vsColor = (System.Windows.Media.Color)Instance.ToolTipText;
            // Light tooltip text gets a white backdrop at alpha 50 of 255, dark text a black one
            // at alpha 25.
            var isLight = ImageThemingUtilities.IsLight(vsColor);
            Instance.Markdown.SetValue(isLight ? Color.FromArgb(50, 255, 255, 255) : Color.FromArgb(25, 0, 0, 0));
            Instance.MarkdownCode.SetValue(vsColor);

            Instance.ToolTipShadowOpacity.SetValue(isLight ? 0.2588 : 0.1412);
        }

        /// <summary>
        /// Overrides for versions above 17; it also sets ToolTipShadow, which the base Update never
        /// sets, so on older versions that color keeps whatever value the model already had.
        /// </summary>
        private static void Update2026(VSThemeService service)
        {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread(nameof(Update2026));

            // Same check as in Update: a user-set indicator color is left as Update assigned it.
            var textColor = Utilities.FromHexColor(Utilities.Options.InlineBlameTextColor);
            if (textColor == null)
                service.EditorUpdate(Instance.IndicatorText, EditorOverrideColors.PopupSubtleText); // Editor.PopupSubtleText

            // ToolTips
            service.EditorUpdate(Instance.ToolTip, ShellColors.SolidBackgroundFillTertiary);
            // Resolved first to serve as the default for the tooltip plain-text key, which is used
            // only when that key yields zero RGB and the current theme has no entry for it.
            var toolWindowTextColor = service.GetEditorColor(EnvironmentColors.ToolWindowTextColorKey);
            service.EditorUpdate(Instance.ToolTipText, ToolTipsColors.PlainText, toolWindowTextColor); // ToolTips.PlainText
            service.EditorUpdate(Instance.ToolTipBorder, ShellColors.SurfaceStrokeFlyout);
            service.EditorUpdate(Instance.ToolTipShadow, ShellColors.ShadowFlyout);
            service.Update(Instance.ToolTipHyperlinkText, EditorOverrideColors.PopupHyperlink);

            Instance.ToolTipRadius.SetValue(new CornerRadius(6));
            // FindResource throws when the resource is missing, and the cast expects the resource
            // to hold a double.
            double fontSize = (double)Application.Current.FindResource("VsFont.EnvironmentFontSize");
            Instance.BottomBlameFontSize.SetValue(fontSize);
            Instance.BottomPadding.SetValue(new Thickness(0, 0, 5, 0));
            // Thickness arguments run left, top, right, bottom: 12 on the sides and bottom, 2 on
            // top.
            Instance.ToolTipMargin.SetValue(new Thickness(12, 2, 12, 12));
        }
    }
}
