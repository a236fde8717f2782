/*
 * View model holding theme values for the blame visuals: colors for the indicator text, bottom
 * blame bar, markdown, tooltip, and added or removed lines and words, plus sizes, radii, margins
 * and a maximum width.
 */
using GitLineCodeLens.Properties;
using System.Runtime.CompilerServices;
using System.Windows;

namespace GitLineCodeLens.Models
{
    internal class ThemeModel : BaseModel
    {
        /// <summary>
        /// When converted to Color, an unset ColorProperty gives Transparent. For any other target
        /// it gives a brush, or null when unset.
        /// </summary>
        public ColorProperty IndicatorText => GetProperty<ColorProperty>();
        public ColorProperty BottomBlameText => GetProperty<ColorProperty>();
        public ColorProperty BottomBlame => GetProperty<ColorProperty>();
        public ModelProperty<double> BottomBlameFontSize => GetProperty<ModelProperty<double>>();
        public ModelProperty<CornerRadius> ToolTipRadius => GetProperty<ModelProperty<CornerRadius>>();
        public ModelProperty<Thickness> BottomPadding => GetProperty<ModelProperty<Thickness>>();
        public ColorProperty Markdown => GetProperty<ColorProperty>();
        public ColorProperty MarkdownCode => GetProperty<ColorProperty>();
        public ColorProperty ToolTip => GetProperty<ColorProperty>();
        public ColorProperty ToolTipText => GetProperty<ColorProperty>();
        public ColorProperty ToolTipBorder => GetProperty<ColorProperty>();
        public ColorProperty ToolTipHyperlinkText => GetProperty<ColorProperty>();
        public ColorProperty ToolTipShadow => GetProperty<ColorProperty>();
        /// <summary>
        /// A plain double, so an unset opacity reads as 0 rather than null.
        /// </summary>
        public ModelProperty<double> ToolTipShadowOpacity => GetProperty<ModelProperty<double>>();
        public ModelProperty<Thickness> ToolTipMargin => GetProperty<ModelProperty<Thickness>>();
        public ColorProperty RemoveLineText => GetProperty<ColorProperty>();
        public ColorProperty RemoveLine => GetProperty<ColorProperty>();
        public ColorProperty AddLineText => GetProperty<ColorProperty>();
        public ColorProperty AddLine => GetProperty<ColorProperty>();
        public ColorProperty RemoveWordBorder => GetProperty<ColorProperty>();
        public ColorProperty RemoveWord => GetProperty<ColorProperty>();
        public ColorProperty AddWordBorder => GetProperty<ColorProperty>();
        public ColorProperty AddWord => GetProperty<ColorProperty>();
        /// <summary>
        /// Unset, this reads as 0, since GetValue returns default(int).
        /// </summary>
        public ModelProperty<int> MaxWidth => GetProperty<ModelProperty<int>>();
    }
}
